namespace Lic3Conf.Model
{
    /// <summary>
    /// One known product key, offered as a suggestion in the ticket box.
    /// </summary>
    public class ProductKeyLine
    {
        public string text { get; set; }

        public override string ToString() { return text; }
    }
}
