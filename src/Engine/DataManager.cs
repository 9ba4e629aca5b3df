namespace WelvaZa.EnviroCom.Engine
{
    /// <summary>
    /// Handed from the view model to the engine and its tasks; holds nothing yet.
    /// </summary>
    public class DataManager
    {
    }
}
