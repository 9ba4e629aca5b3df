using System.Windows;
using System.Windows.Controls;
using WelvaZa.EnviroCom.Views;

namespace WelvaZa.EnviroCom
{
    public interface ISwitchable
    {
        /// <summary>
        /// Основная функция, которая получает состояние в виде параметра
        /// </summary>
        /// <param name="state"></param>
        void UtilizeState(object state);
    }
}
