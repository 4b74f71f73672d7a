namespace Tests
{
    /// <summary>A form with strings of its own in LocalizedForm.resx.</summary>
    public class LocalizedForm : System.Windows.Forms.Form { }
}
