using System;
using System.Windows;
using System.Windows.Controls;

namespace TakReplay.Views
{
    public partial class DatabaseNamePrompt : Window
    {
        private const string Extension = ".cpr";

        public DatabaseNamePrompt()
        {
            InitializeComponent();

            NameTextBox.Text = Properties.Resources.DefaultName;
            // Set here as well, since TextChanged is not raised when the default name is empty.
            OkButton.IsEnabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Shows the prompt modally. Returns the entered name ending in ".cpr", or null when the
        /// prompt is cancelled or closed.
        /// </summary>
        public new string Show()
        {
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsLoaded)
                Owner = owner;

            if (ShowDialog() != true)
                return null;

            var name = NameTextBox.Text.Trim();
            if (!name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                name += Extension;

            return name;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            NameTextBox.Focus();
            NameTextBox.SelectAll();
        }

        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            OkButton.IsEnabled = !string.IsNullOrWhiteSpace(NameTextBox.Text);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NameTextBox.Text))
                return;

            DialogResult = true;
        }
    }
}
