namespace NordeRixSuiteAddIn.HelperClasses
{
    /// <summary>
    /// Event handler for items list change event (item modified)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ItemChangeEventHandler(object sender, ItemChangeOrAddEventArgs e);

    /// <summary>
    /// Event handler for items list add event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ItemAddEventHandler(object sender, ItemChangeOrAddEventArgs e);

    /// <summary>
    /// Event handler for items list remeove event
    /// </summary>
    /// <param name="sender"></param>
    public delegate void ItemRemoveEventHandler(object sender);
}
