using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Grasshopper.Kernel;

namespace Motion.Toolbar
{
    /// <summary>
    /// Lists the components; a double-click or Jump confirms the selected one.
    /// </summary>
    public class JumpToComponentDialog : Window
    {
        private readonly ListBox componentList = new ListBox();

        public IGH_DocumentObject SelectedComponent { get; private set; }

        public JumpToComponentDialog(IEnumerable<IGH_DocumentObject> components)
        {
            Title = "Jump to Component";
            Width = 300;
            Height = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            foreach (var component in components)
                componentList.Items.Add(new ListBoxItem { Content = $"{component.NickName} ({component.Name})", Tag = component });
            componentList.MouseDoubleClick += (s, e) => Confirm();

            var jumpButton = new Button { Content = "Jump", IsDefault = true };
            jumpButton.Click += (s, e) => Confirm();
            var panel = new DockPanel();
            DockPanel.SetDock(jumpButton, Dock.Bottom);
            panel.Children.Add(jumpButton);
            panel.Children.Add(componentList);
            Content = panel;
        }

        /// <summary>
        /// Takes the selected component and closes with a true result; without a selection the
        /// dialog stays open.
        /// </summary>
        private void Confirm()
        {
            SelectedComponent = (componentList.SelectedItem as ListBoxItem)?.Tag as IGH_DocumentObject;
            if (SelectedComponent != null)
                DialogResult = true;
        }
    }
}
