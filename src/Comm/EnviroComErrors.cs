namespace WelvaZa.EnviroCom.Comm
{
    /// <summary>
    /// Основные ошибки ACDC.
    /// </summary>
    public enum EnviroComErrors
    {
        /// <summary>
        /// Ошибок нет.
        /// </summary>
        Ok,

        /// <summary>
        /// Ошибка формата.
        /// </summary>
        BadFormat,

        /// <summary>
        /// Ошибка записи.
        /// </summary>
        WriteError,

        /// <summary>
        /// Нет ответа от ACDC-устройства.
        /// </summary>
        NoRespond,

        /// <summary>
        /// Другая ошибка.
        /// </summary>
        Other,

        /// <summary>
        /// Порт занят другим процессом.
        /// </summary>
        CommPortBusy,
    }
}
