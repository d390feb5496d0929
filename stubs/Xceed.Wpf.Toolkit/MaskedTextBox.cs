// Stand-in for the masked text box of the Extended WPF Toolkit, which no package registry here
// serves. It holds only what Lic3Conf uses, built on System.ComponentModel.MaskedTextProvider.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box whose Text always shows the mask: the literals, the characters that fill it and
    /// the prompt character at every open position.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        private MaskedTextProvider provider;
        private string mask;
        private char promptChar = '_';

        public string Mask
        {
            get { return mask; }
            set { mask = value; Rebuild(); }
        }

        public char PromptChar
        {
            get { return promptChar; }
            set { promptChar = value; Rebuild(); }
        }

        public bool IsMaskCompleted { get { return provider != null && provider.MaskCompleted; } }

        /// <summary>
        /// Applies the mask once the control is initialized, so that its Text changes only after
        /// the bindings that XAML sets on it.
        /// </summary>
        private void Rebuild()
        {
            if (!IsInitialized) return;
            provider = string.IsNullOrEmpty(mask) ? null : new MaskedTextProvider(mask) { PromptChar = promptChar };
            if (provider != null)
            {
                Fill(Text, 0);
                Text = provider.ToDisplayString();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Rebuild();
        }

        /// <summary>
        /// Puts the characters into the mask from the position on; a character that does not fit
        /// its position and a prompt character are left out, literals keep their places, so a
        /// text pasted behind the prompts of the box fills it from the start.
        /// </summary>
        private int Fill(string text, int position)
        {
            int testPosition;
            MaskedTextResultHint hint;
            foreach (char c in text ?? string.Empty)
            {
                if (position >= provider.Length) break;
                if (c == promptChar) continue;
                if (provider.Replace(c, position, out testPosition, out hint)) position = testPosition + 1;
            }
            return position;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (provider == null)
            {
                base.OnPreviewTextInput(e);
                return;
            }
            e.Handled = true;
            int position = Fill(e.Text, SelectionStart);
            Text = provider.ToDisplayString();
            CaretIndex = position;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (provider != null)
            {
                string display = provider.ToDisplayString();
                if (Text != display)
                {
                    // An assigned or edited text is put into the mask again; when that gives another
                    // text, the text box changes once more, to the masked form, and only that
                    // change is reported.
                    int caret = CaretIndex;
                    provider.Clear();
                    Fill(Text, 0);
                    if (Text != provider.ToDisplayString())
                    {
                        Text = provider.ToDisplayString();
                        CaretIndex = caret;
                        return;
                    }
                }
            }
            base.OnTextChanged(e);
        }
    }
}
