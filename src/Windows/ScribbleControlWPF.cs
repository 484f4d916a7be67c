using System.Windows;
using System.Windows.Controls;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Motion.Windows
{
    /// <summary>
    /// The scribble editor: adds a scribble with the typed text to the document.
    /// </summary>
    public class ScribbleControlWPF : Window
    {
        private readonly GH_Document document;
        private readonly TextBox textBox = new TextBox { AcceptsReturn = true };

        public ScribbleControlWPF(GH_Document document)
        {
            this.document = document;
            Title = "Scribble";
            Width = 300;
            Height = 200;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var addButton = new Button { Content = "Add" };
            addButton.Click += (s, e) => AddScribble();
            var panel = new DockPanel();
            DockPanel.SetDock(addButton, Dock.Bottom);
            panel.Children.Add(addButton);
            panel.Children.Add(textBox);
            Content = panel;
        }

        /// <summary>
        /// Adds the scribble at the centre of the view, then closes the editor.
        /// </summary>
        private void AddScribble()
        {
            var scribble = new GH_Scribble { Text = textBox.Text };
            scribble.CreateAttributes();
            scribble.Attributes.Pivot = Instances.ActiveCanvas.Viewport.MidPoint;
            document.AddObject(scribble, false);
            Instances.ActiveCanvas.Refresh();
            Close();
        }
    }
}
