namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// A range whose column offsets are being edited; the Word Writer only keeps a list of them.
    /// </summary>
    public class EditedOffsetRange
    {
    }
}
