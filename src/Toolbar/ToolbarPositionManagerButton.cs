/*
 * Moves the Motion toolbar buttons between the Grasshopper editor's own toolbar and a separate
 * strip docked at the top, bottom, left or right, and saves the choice as XML under the user's
 * application data folder. Setup waits for the first canvas: PriorityLoad subscribes to
 * CanvasCreated, and the handler unsubscribes, builds the button and reapplies the saved position
 * after a one-second timer. Every move goes through SetToolbarPosition. It takes the buttons out
 * of their current owner, places them sorted by an order property read through reflection,
 * refreshes the icon, saves the setting and shows a canvas message. The Visible flag of the shared
 * CustomMotionToolbar strip decides which toolbar is treated as holding the buttons, so it must
 * stay in step with where the items actually are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System.Xml.Serialization;
using Motion.Properties;

namespace Motion.Toolbar
{
    public class ToolbarPositionManagerButton : MotionToolbarButton
    {
        #region Settings Persistence

        /// <summary>
        /// Holds the only persisted value; XmlSerializer writes the public Position property and
        /// rebuilds it through the parameterless constructor.
        /// </summary>
        [Serializable]
        public class ToolbarSettings
        {
            public ToolbarPosition Position { get; set; }

            // XmlSerializer builds the settings through this constructor.
            public ToolbarSettings()
            {
            }

            public ToolbarSettings(ToolbarPosition position)
            {
                Position = position;
            }
        }

        /// <summary>
        /// Combines the application data folder with three string-table segments, the last used as
        /// the file name; SaveToolbarSettings creates the enclosing folder when it is missing.
        /// </summary>
        private static readonly string SettingsFilePath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            LookupString(23858),
            LookupString(938),
            LookupString(25550));

        private static string LookupString(int id)
        {
            return ResourceStrings.StringTable.CekqA1xtlS(id);
        }

        /// <summary>
        /// Rewrites the whole file on each call. Any I/O or serialization error is shown in a
        /// message box and swallowed, so a failed save leaves the toolbar move that preceded it in
        /// place.
        /// </summary>
        private void SaveToolbarSettings(ToolbarPosition position)
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(SettingsFilePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                var serializer = new XmlSerializer(typeof(ToolbarSettings));
                using (StreamWriter writer = new StreamWriter(SettingsFilePath))
                {
                    serializer.Serialize(writer, new ToolbarSettings(position));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(LookupString(25490) + ex.Message);
            }
        }

        /// <summary>
        /// If there is no file, nothing changes and the buttons stay where setup put them. A read
        /// or deserialize error is reported in a message box and the saved position is ignored.
        /// </summary>
        private void LoadToolbarSettings()
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                {
                    var serializer = new XmlSerializer(typeof(ToolbarSettings));
                    ToolbarSettings settings;
                    using (StreamReader reader = new StreamReader(SettingsFilePath))
                    {
                        settings = (ToolbarSettings)serializer.Deserialize(reader);
                    }

                    if (settings != null)
                    {
                        // A WinForms Timer ticks on the UI thread only after the current setup
                        // handler returns, and stopping it in the first tick makes it fire once.
                        // Applying the position also saves it again and shows the change message.
                        Timer initDelayTimer = new Timer { Interval = 1000 };
                        initDelayTimer.Tick += (sender, e) =>
                        {
                            initDelayTimer.Stop();
                            SetToolbarPosition(settings.Position);
                        };
                        initDelayTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(LookupString(25520) + ex.Message);
            }
        }

        #endregion

        #region Properties and Fields

        protected override int ToolbarOrder => 0;
        private ToolStripButton positionButton;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// Cached Grasshopper toolbar and its item collection, refreshed by GetToolbarButtons. The
        /// restore and separator helpers read them, so they depend on that method having run first
        /// in the same move.
        /// </summary>
        private ToolStrip grasshopperToolbar;
        private ToolStripItemCollection grasshopperItems;

        #endregion

        #region Initialization and Setup

        public ToolbarPositionManagerButton()
        {
        }

        /// <summary>
        /// InitializeToolbarGroup runs first, and the button must exist before ConfigureButton sets
        /// its properties and handlers on it.
        /// </summary>
        private void AddPositionManagerButton()
        {
            InitializeToolbarGroup();
            positionButton = new ToolStripButton();
            ConfigureButton();
            AddButtonToToolbars(positionButton);
        }

        #endregion

        #region Button Configuration

        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first means only the first canvas triggers setup; if no document
            // editor exists then, no button is added and no later canvas retries.
            Instances.CanvasCreated -= OnCanvasCreated;
            var editor = Instances.DocumentEditor;
            if (editor != null)
            {
                AddPositionManagerButton();
                LoadToolbarSettings();
            }
        }

        /// <summary>
        /// Left click goes through OnButtonClicked to report the position. Right mouse down opens
        /// the context menu built here, whose entries all call SetToolbarPosition.
        /// </summary>
        private void ConfigureButton()
        {
            positionButton.ToolTipText = LookupString(25124);
            positionButton.Size = new System.Drawing.Size(24, 24);
            positionButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            SetButtonImage();
            positionButton.Text = LookupString(25176);
            positionButton.Click += (sender, e) => OnButtonClicked(sender, e);
            InitializeContextMenu();
            positionButton.MouseDown += OnButtonMouseDown;
        }

        /// <summary>
        /// A hidden custom strip means the buttons sit on the Grasshopper toolbar, which gets its
        /// own icon. When the strip is visible, any position other than the four docked sides falls
        /// back to the top icon.
        /// </summary>
        private void SetButtonImage()
        {
            if (!CustomMotionToolbar.customMotionToolbar.Visible)
            {
                positionButton.Image = Resources.ToolbarPositionManagerOnToolbar;
                return;
            }

            switch (CustomMotionToolbar.CurrentPosition)
            {
                case ToolbarPosition.Top:
                    positionButton.Image = Resources.ToolbarPositionManagerTop;
                    break;
                case ToolbarPosition.Bottom:
                    positionButton.Image = Resources.ToolbarPositionManagerBottom;
                    break;
                case ToolbarPosition.Left:
                    positionButton.Image = Resources.ToolbarPositionManagerLeft;
                    break;
                case ToolbarPosition.Right:
                    positionButton.Image = Resources.ToolbarPositionManagerRight;
                    break;
                default:
                    positionButton.Image = Resources.ToolbarPositionManagerTop;
                    break;
            }
        }

        #endregion

        #region Context Menu Handling

        private void InitializeContextMenu()
        {
            contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(LookupString(13744), null, OnTopClicked);
            contextMenu.Items.Add(LookupString(13702), null, OnLeftClicked);
            contextMenu.Items.Add(LookupString(13730), null, OnRightClicked);
            contextMenu.Items.Add(LookupString(13854), null, OnBottomClicked);
            contextMenu.Items.Add(LookupString(25222), null, OnOnToolbarClicked);
        }

        /// <summary>
        /// Only the right button opens the menu. Mouse coordinates are converted to screen space
        /// through the item's owning strip, or through positionButton's owner when the sender is
        /// not an item with an owner.
        /// </summary>
        private void OnButtonMouseDown(object sender, MouseEventArgs e)
        {
            bool isRightClick = e.Button == MouseButtons.Right;
            System.Drawing.Point menuLocation;

            if (isRightClick)
            {
                ToolStripItem clickedItem = sender as ToolStripItem;
                if (clickedItem != null && clickedItem.Owner != null)
                {
                    menuLocation = clickedItem.Owner.PointToScreen(new System.Drawing.Point(e.X, e.Y));
                }
                else
                {
                    menuLocation = positionButton.Owner.PointToScreen(new System.Drawing.Point(e.X, e.Y));
                }

                contextMenu.Show(menuLocation);
            }
        }

        #endregion

        #region Button Click Handling

        protected override void OnButtonClicked(object sender, EventArgs e)
        {
            ShowCurrentPosition();
        }

        /// <summary>
        /// The initial string stays in place when the strip is visible but CurrentPosition matches
        /// none of the four docked cases.
        /// </summary>
        private void ShowCurrentPosition()
        {
            string positionName = LookupString(25246);
            if (!CustomMotionToolbar.customMotionToolbar.Visible)
            {
                positionName = LookupString(25222);
            }
            else
            {
                switch (CustomMotionToolbar.CurrentPosition)
                {
                    case ToolbarPosition.Top:
                        positionName = LookupString(13744);
                        break;
                    case ToolbarPosition.Left:
                        positionName = LookupString(13702);
                        break;
                    case ToolbarPosition.Right:
                        positionName = LookupString(13730);
                        break;
                    case ToolbarPosition.Bottom:
                        positionName = LookupString(13854);
                        break;
                }
            }

            ShowTemporaryMessage(Instances.ActiveCanvas, LookupString(25264) + positionName);
        }

        #endregion

        #region Toolbar Position Management

        /// <summary>
        /// The order matters here. Buttons are collected while the strip's Visible flag still
        /// reflects the old placement, and the icon is refreshed after the move because it reads
        /// the new Visible flag and CurrentPosition. The setting is saved even if placement stopped
        /// early, and the message shows the enum name through string.Format.
        /// </summary>
        private void SetToolbarPosition(ToolbarPosition position)
        {
            List<ToolStripItem> buttons = GetToolbarButtons();
            if (position == ToolbarPosition.OnToolbar)
            {
                RestoreButtonsToGrasshopperToolbar(buttons);
            }
            else
            {
                MoveButtonsToCustomToolbar(buttons, position);
            }
            SetButtonImage();
            SaveToolbarSettings(position);
            ShowTemporaryMessage(Instances.ActiveCanvas, string.Format(LookupString(25194), position));
        }

        #endregion

        #region Context Menu Item Handlers

        private void OnTopClicked(object sender, EventArgs e)
        {
            SetToolbarPosition(ToolbarPosition.Top);
        }

        private void OnLeftClicked(object sender, EventArgs e)
        {
            SetToolbarPosition(ToolbarPosition.Left);
        }

        private void OnRightClicked(object sender, EventArgs e)
        {
            SetToolbarPosition(ToolbarPosition.Right);
        }

        private void OnBottomClicked(object sender, EventArgs e)
        {
            SetToolbarPosition(ToolbarPosition.Bottom);
        }

        private void OnOnToolbarClicked(object sender, EventArgs e)
        {
            SetToolbarPosition(ToolbarPosition.OnToolbar);
        }

        #endregion

        #region Toolbar Button Management

        /// <summary>
        /// Reads a non-public instance field of GH_DocumentEditor by the name taken from the string
        /// table. The method returns null when there is no editor, the field is not found or its
        /// value is null. A failed cast or reflection error is shown in a message box and also
        /// yields null.
        /// </summary>
        private static ToolStrip GetGrasshopperToolbar()
        {
            try
            {
                var documentEditor = Instances.DocumentEditor;
                if (documentEditor != null)
                {
                    var toolbarField = typeof(GH_DocumentEditor).GetField(LookupString(23826),
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField);
                    if (toolbarField != null)
                    {
                        object fieldValue = toolbarField.GetValue(documentEditor);
                        if (fieldValue != null)
                        {
                            return (ToolStrip)fieldValue;
                        }
                    }
                }
                return null;
            }
            catch (Exception error)
            {
                MessageBox.Show(LookupString(25286) + error.Message);
                return null;
            }
        }

        /// <summary>
        /// Hides the strip before moving anything. If the Grasshopper toolbar cannot be found, it
        /// returns with the items still on the hidden strip. Otherwise it appends the items between
        /// two new separators.
        /// </summary>
        private static void MoveItemsToGrasshopperToolbar()
        {
            CustomMotionToolbar.customMotionToolbar.Visible = false;
            ToolStrip grasshopperToolstrip = GetGrasshopperToolbar();
            if (grasshopperToolstrip == null)
            {
                return;
            }

            grasshopperToolstrip.Items.Add(new ToolStripSeparator());
            // Taking index 0 on each pass keeps the strip's left-to-right order, and the loop ends
            // when the strip is empty.
            while (CustomMotionToolbar.customMotionToolbar.Items.Count > 0)
            {
                ToolStripItem item = CustomMotionToolbar.customMotionToolbar.Items[0];
                CustomMotionToolbar.customMotionToolbar.Items.RemoveAt(0);
                grasshopperToolstrip.Items.Add(item);
            }
            grasshopperToolstrip.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Collects from one source only, chosen by the strip's Visible flag. Collected items are
        /// removed from their owner, so the caller has to place every one of them again.
        /// </summary>
        private List<ToolStripItem> GetToolbarButtons()
        {
            var buttons = new List<ToolStripItem>();

            ToolStrip ghToolbar = GetGrasshopperToolbar();
            if (ghToolbar != null)
            {
                grasshopperToolbar = ghToolbar;
                grasshopperItems = ghToolbar.Items;
            }

            // When the strip is hidden and no Grasshopper toolbar was ever found, the list comes
            // back empty and the move does nothing.
            if (grasshopperToolbar != null && !CustomMotionToolbar.customMotionToolbar.Visible)
            {
                CollectGrasshopperToolbarButtons(buttons);
            }

            if (CustomMotionToolbar.customMotionToolbar.Visible)
            {
                CollectCustomToolbarButtons(buttons);
            }

            return buttons;
        }

        private void CollectGrasshopperToolbarButtons(List<ToolStripItem> buttons)
        {
            // Walking backwards keeps RemoveAt from shifting items that have not been checked yet.
            // For items [A(Motion), X, B(Motion)], the list becomes [B, A] and X stays; sorting
            // later fixes the order.
            for (int i = grasshopperItems.Count - 1; i >= 0; i--)
            {
                ToolStripItem item = grasshopperItems[i];
                if (item.Tag is MotionToolbarButton)
                {
                    buttons.Add(item);
                    grasshopperItems.RemoveAt(i);
                }
            }
        }

        private void CollectCustomToolbarButtons(List<ToolStripItem> buttons)
        {
            // Takes every item on the strip, whatever its Tag, and removes it from the strip in
            // reverse order.
            for (int i = CustomMotionToolbar.customMotionToolbar.Items.Count - 1; i >= 0; i--)
            {
                ToolStripItem item = CustomMotionToolbar.customMotionToolbar.Items[i];
                buttons.Add(item);
                CustomMotionToolbar.customMotionToolbar.Items.RemoveAt(i);
            }
        }

        #endregion

        #region Button Repositioning

        /// <summary>
        /// Returns 0 for a null button, which covers items whose Tag is not a MotionToolbarButton,
        /// and for types without the property. A property that does not return an int throws an
        /// InvalidCastException from the unboxing cast.
        /// </summary>
        private int GetButtonSortOrder(MotionToolbarButton button)
        {
            if (button != null)
            {
                var buttonType = button.GetType();
                var orderProperty = buttonType.GetProperty(LookupString(25462),
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

                if (orderProperty != null)
                {
                    return (int)orderProperty.GetValue(button, null);
                }
            }
            return 0;
        }

        /// <summary>
        /// Makes sure at least two separators exist, then inserts the sorted buttons just after the
        /// second separator counted from the end. The strip is hidden afterwards in every case.
        /// </summary>
        private void RestoreButtonsToGrasshopperToolbar(List<ToolStripItem> buttons)
        {
            if (grasshopperToolbar != null)
            {
                EnsureSeparators();
                SortButtonsBySortOrder(buttons);
                int separatorIndex = FindInsertIndex();
                if (separatorIndex != -1) InsertButtons(buttons, separatorIndex);
            }
            CustomMotionToolbar.customMotionToolbar.Visible = false;
        }

        private void InsertButtons(List<ToolStripItem> buttons, int separatorIndex)
        {
            // Indexes increase by one, so the sorted order carries over. With the separator at
            // index 5, the buttons land at 6, 7, 8 and so on.
            int insertIndex = separatorIndex + 1;

            foreach (ToolStripItem button in buttons)
            {
                grasshopperItems.Insert(insertIndex++, button);
                // Checked after each insert. If an item is not in the collection, the loop shows a
                // message and stops, and the remaining buttons are not inserted.
                if (!grasshopperItems.Contains(button))
                {
                    ShowTemporaryMessage(Instances.ActiveCanvas, LookupString(25360));
                    return;
                }
            }
        }

        /// <summary>
        /// The strip is made visible and its position set before layout, so ConfigureToolbar reads
        /// the new CurrentPosition when it checks it.
        /// </summary>
        private void MoveButtonsToCustomToolbar(List<ToolStripItem> buttons, ToolbarPosition position)
        {
            CustomMotionToolbar.customMotionToolbar.Visible = true;
            CustomMotionToolbar.SetPosition(position);
            ConfigureToolbarLayout(position);
            SortButtonsBySortOrder(buttons);

            foreach (ToolStripItem button in buttons)
            {
                CustomMotionToolbar.customMotionToolbar.Items.Add(button);
            }
            CustomMotionToolbar.customMotionToolbar.PerformLayout();
        }

        /// <summary>
        /// Horizontal strips are 30 high and take the Grasshopper toolbar's width; vertical strips
        /// are 40 wide (30 + 10) and take the active canvas height. OnToolbar matches no case and
        /// leaves the layout unchanged.
        /// </summary>
        private void ConfigureToolbarLayout(ToolbarPosition position)
        {
            ToolStrip ghToolbar = GetGrasshopperToolbar();
            int toolbarThickness = 30;

            switch (position)
            {
                case ToolbarPosition.Top:
                    ConfigureToolbar(DockStyle.Top, ghToolbar.Width, toolbarThickness, ToolStripLayoutStyle.HorizontalStackWithOverflow);
                    break;
                case ToolbarPosition.Bottom:
                    ConfigureToolbar(DockStyle.Bottom, ghToolbar.Width, toolbarThickness, ToolStripLayoutStyle.HorizontalStackWithOverflow);
                    break;
                case ToolbarPosition.Left:
                    ConfigureToolbar(DockStyle.Left, toolbarThickness + 10, Instances.ActiveCanvas.Height, ToolStripLayoutStyle.VerticalStackWithOverflow);
                    break;
                case ToolbarPosition.Right:
                    ConfigureToolbar(DockStyle.Right, toolbarThickness + 10, Instances.ActiveCanvas.Height, ToolStripLayoutStyle.VerticalStackWithOverflow);
                    break;
            }
        }

        private void SortButtonsBySortOrder(List<ToolStripItem> buttons)
        {
            // List.Sort is not stable, so buttons with equal order values may come out in any
            // relative order.
            buttons.Sort((a, b) =>
            {
                int orderA = GetButtonSortOrder(a.Tag as MotionToolbarButton);
                int orderB = GetButtonSortOrder(b.Tag as MotionToolbarButton);
                return orderA.CompareTo(orderB);
            });
        }

        #endregion

        #region Toolbar Configuration Helpers

        /// <summary>
        /// AutoSize is turned off so the explicit Width and Height take effect; the 24×24 image
        /// scaling matches the button size set in ConfigureButton.
        /// </summary>
        private void ConfigureToolbar(DockStyle dockStyle, int width, int height, ToolStripLayoutStyle layoutStyle)
        {
            CustomMotionToolbar.customMotionToolbar.AutoSize = false;
            CustomMotionToolbar.customMotionToolbar.Dock = dockStyle;
            CustomMotionToolbar.customMotionToolbar.Width = width;
            CustomMotionToolbar.customMotionToolbar.Height = height;
            CustomMotionToolbar.customMotionToolbar.GripStyle = ToolStripGripStyle.Hidden;
            CustomMotionToolbar.customMotionToolbar.LayoutStyle = layoutStyle;
            CustomMotionToolbar.customMotionToolbar.ImageScalingSize = new System.Drawing.Size(24, 24);

            if (CustomMotionToolbar.CurrentPosition == ToolbarPosition.OnToolbar)
            {
                MoveItemsToGrasshopperToolbar();
            }
        }

        /// <summary>
        /// Scans from the start for the first two separators. A missing first separator is inserted
        /// before the last item and a missing second one is appended. For example, [New, Open,
        /// Save] becomes [New, Open, sep, Save, sep].
        /// </summary>
        private void EnsureSeparators()
        {
            bool foundFirstSeparator = false;
            bool foundSecondSeparator = false;

            for (int i = 0; i < grasshopperItems.Count; i++)
            {
                if (grasshopperItems[i] is ToolStripSeparator)
                {
                    if (!foundFirstSeparator)
                    {
                        foundFirstSeparator = true;
                    }
                    else
                    {
                        foundSecondSeparator = true;
                        break;
                    }
                }
            }

            if (!foundFirstSeparator)
            {
                grasshopperItems.Insert(grasshopperItems.Count - 1, new ToolStripSeparator());
            }

            if (!foundSecondSeparator)
            {
                grasshopperItems.Add(new ToolStripSeparator());
            }
        }

        /// <summary>
        /// Scans from the end and returns the index of the second separator it meets, or -1 when
        /// there are fewer than two. For [a, sep, b, sep, c, sep], the scan sees index 5, then
        /// index 3, so it returns 3.
        /// </summary>
        private int FindInsertIndex()
        {
            int separatorCount = 0;
            for (int i = grasshopperItems.Count - 1; i >= 0; i--)
            {
                if (grasshopperItems[i] is ToolStripSeparator)
                {
                    separatorCount++;
                    if (separatorCount == 2)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        #endregion
    }
}
