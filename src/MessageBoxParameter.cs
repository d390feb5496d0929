using System;
using System.Threading.Tasks;

namespace Lic3Conf
{
    /// <summary>
    /// A message with its own buttons. A click hands the button's text to ButtonFunc; a result
    /// that is not null is shown next.
    /// </summary>
    public class MessageBoxParameter
    {
        public string Caption { get; set; }
        public string Text { get; set; }
        public TWithIndex<string> Button { get; set; }
        public Func<string, Task<MessageBoxParameter>> ButtonFunc { get; set; }
    }
}
