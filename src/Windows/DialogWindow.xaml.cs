/*
 * Shows a modal message dialog that reports which button the user pressed through an optional
 * callback. Show builds the window, sets MainWindow.Instance as its data context, and blocks in
 * ShowDialog until a button closes it. In Ok mode only the first button stays visible, labelled
 * "OK", and it reports Ok. In YesNoCancel mode the three buttons report Yes, No and Cancel. Every
 * button closes the window, with or without a callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Anwesenheitsprüfung.Windows
{
    /// <summary>
    /// Interaktionslogik für DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {

        /// <summary>
        /// Optional callback that a button handler invokes once, before the window closes; when it
        /// is null, the buttons only close the window.
        /// </summary>
        private Action<DialogWindowResult> windowDelegate;
        private DialogWindowMode windowMode;

        public static void Show(string msg, DialogWindowMode mode = DialogWindowMode.Ok, Action<DialogWindowResult> windowDelegate = null)
        {
            DialogWindow window = new DialogWindow(mode, msg, windowDelegate);
            window.DataContext = MainWindow.Instance;
            window.ShowDialog();
        }

        private DialogWindow(DialogWindowMode mode, string msg, Action<DialogWindowResult> windowDelegate)
        {
            InitializeComponent();
            label.Content = msg;
            this.windowMode = mode;
            this.windowDelegate = windowDelegate;

            // Only Ok mode changes the buttons; any other mode keeps them as the XAML declares
            // them.
            if (windowMode.Equals(DialogWindowMode.Ok))
            {
                yes_btn.Content = "OK";
                no_btn.Visibility = Visibility.Hidden;
                cancel_btn.Visibility = Visibility.Hidden;
            }
        }
        private void yes_btn_Click(object sender, RoutedEventArgs e)
        {
            // A mode other than Ok or YesNoCancel invokes nothing, but the window still closes.
            if (windowDelegate != null)
            {
                if (windowMode.Equals(DialogWindowMode.Ok))
                {
                    windowDelegate.Invoke(DialogWindowResult.Ok);
                }
                else if (windowMode.Equals(DialogWindowMode.YesNoCancel))
                {
                    windowDelegate.Invoke(DialogWindowResult.Yes);
                }
            }
            // The ShowDialog call in Show returns only after this Close, so the callback has
            // already run by then.
            Close();
        }

        private void no_btn_Click(object sender, RoutedEventArgs e)
        {
            if (windowDelegate != null)
            {
                if (windowMode.Equals(DialogWindowMode.Ok))
                {
                    // We should not read this part of the code
                }
                else if (windowMode.Equals(DialogWindowMode.YesNoCancel))
                {
                    windowDelegate.Invoke(DialogWindowResult.No);
                }
            }
            Close();
        }

        private void cancel_btn_Click(object sender, RoutedEventArgs e)
        {

            if (windowDelegate != null)
            {
                if (windowMode.Equals(DialogWindowMode.Ok))
                {
                    // We should not read this part of the code
                }
                else if (windowMode.Equals(DialogWindowMode.YesNoCancel))
                {
                    windowDelegate.Invoke(DialogWindowResult.Cancel);
                }
            }
            Close();
        }
    }
}
