// Stand-in for the DateTimePicker of the Extended WPF Toolkit (Xceed; not served here): a text box
// that edits a date and time as Value. Only the members that AddEditStudentPage uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimePicker)d).ShowValue()));

        // Set while the text and the value are brought in line, so that neither writes back.
        private bool busy;

        /// <summary>
        /// Null while the text is empty; text that is no date and time leaves the value as it was.
        /// </summary>
        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private void ShowValue()
        {
            if (busy) return;
            busy = true;
            Text = Value.HasValue ? Value.Value.ToString("G") : "";
            busy = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (busy) return;
            busy = true;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (DateTime.TryParse(Text, out DateTime parsed))
                Value = parsed;
            busy = false;
        }
    }
}
