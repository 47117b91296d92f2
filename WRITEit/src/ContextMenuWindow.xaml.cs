/*
 * Hosts a radial menu button in a small window and turns clicks on the menu's leaf items into a
 * RadialMenuItemClick event that carries the clicked item in a MenuItemArgs. The constructor
 * builds the menu and button first, places the window near the top right of the primary screen,
 * and defers a native style change to the Loaded event. Each click goes through item_Click, which
 * raises the event and then hides the window unless the item's ClickAction is DontHide; the menu's
 * Closed event also hides the window. Callers move and show the window with showWindow, and drive
 * the menu itself through Open, CloseMenu and isOpen, all of which share the radialMenu field.
 */
namespace com.evritra.writeanywhere.app
{
    using DevComponents.WPF.Controls;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using com.evritra.penmenu;
    using com.evritra.writeanywhere.Core;
    using System.Windows.Data;
    /// <summary>
    /// An instance of this class represents a context menu window and it contains the flyout menu.
    /// </summary>
    public partial class ContextMenuWindow : Window
    {
        /// <summary>
        /// Holds the Copy item, assigned inside the object initializer in CreateRadialMenu so the
        /// instance stays reachable after the menu is built.
        /// </summary>
        RadialMenuItem copyInkItem;

        /// <summary>
        /// Occurs when a radial menu item inside the flyout menu is clicked.
        /// </summary>
        public event EventHandler<MenuItemArgs> RadialMenuItemClick;

        /// <summary>
        /// Set once by SetupRadialMenu from the constructor; isOpen, Open and CloseMenu all read
        /// it, so they rely on construction having finished.
        /// </summary>
        RadialMenu radialMenu;
        DevComponents.WPF.Controls.RadialMenuButton button;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public ContextMenuWindow()
        {
            InitializeComponent();
            // The style change waits for Loaded because the native window handle does not exist
            // yet during construction, so WindowInteropHelper.Handle would still be zero here.
            Loaded += ContextMenuWindow_Loaded;
            SetupRadialMenu();
            // Default position before any showWindow call; for example, if DPIValueConvert(200)
            // returned 250, Left on a 1920-wide primary screen would be 1670.
            Left = SystemParameters.PrimaryScreenWidth - ScalingHelper.getInstance().DPIValueConvert(200);
            Top = ScalingHelper.getInstance().DPIValueConvert(230);
        }
        /// <summary>
        /// Mark this window as non-activating so that it does not take the focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            // Read, OR, write back: the current extended style is fetched first so that only the
            // one added bit changes and every bit already set is kept.
            int exStyle = (int)Native.GetWindowLong(wndHelper.Handle, -20);
            exStyle |= 0x08000000;
            Native.SetWindowLong(wndHelper.Handle, -20, exStyle);
        }
        /// <summary>
        /// Setup the flyout menu.
        /// </summary>
        private void SetupRadialMenu()
        {
            radialMenu = CreateRadialMenu();
            radialMenu.MinimumSegmentCount = 6;
            radialMenu.Foreground = Brushes.Black;
            // Hiding on Closed keeps the host window from staying on screen after the menu
            // collapses without a leaf being clicked.
            radialMenu.Closed += new RoutedEventHandler(radialMenu_Closed);
            button = new RadialMenuButton();
            // Assigning RadialMenu links this button to the menu built above; the button is the
            // only child this method adds to RootGrid.
            button.RadialMenu = radialMenu;
            button.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            button.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            // The relative pack URI resolves to a resource compiled into the WRITEit assembly, so
            // the image file must keep this name and build action.
            button.Content = new System.Windows.Controls.Image()
            {
                Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/PencilAngled_32xSM.png", UriKind.RelativeOrAbsolute))
            };
            RootGrid.Children.Add(button);
        }
        /// <summary>
        /// Create a template containing an icon.
        /// </summary>
        /// <returns></returns>
        private static DataTemplate CreateIconTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            factory.SetValue(TextBlock.FontSizeProperty, 17.0);
            factory.SetValue(TextBlock.FontFamilyProperty, new FontFamily(new Uri("pack://application:,,,/"), "/Resource"));
            factory.SetValue(TextBlock.TextProperty, new Binding());

            var template = new DataTemplate();
            template.VisualTree = factory;

            return template;
        }
        /// <summary>
        /// Create a flyout menu and add buttons into the menu. Bind a click event to each button.
        /// </summary>
        /// <returns></returns>
        private RadialMenu CreateRadialMenu()
        {
            // Seven top-level items; Copy and Cut are marked DontHide, so item_Click leaves the
            // window visible after them, while Mode, On/Off and Language carry child lists of two,
            // two and three items with MinimumSegmentCount equal to those counts. Subscribers
            // receive the item itself, so Header and ToolTip are what they can tell items apart
            // by; note that On/Off's tooltips ("Switch", "IMEOn", "IMEOff") differ from their
            // headers.
            var radialMenu = new RadialMenu
            {
                ColorTheme = RadialMenuColorTheme.Silver,
                Items =
                {
                    (copyInkItem = new RadialMenuItem
                    {
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/Copy_6524.png", UriKind.RelativeOrAbsolute))
                        },
                        Header="Copy",
                        ToolTip = "Copy",
                        ClickAction = MenuItemClickAction.DontHide
                    }),
                    new RadialMenuItem
                    {
                        Header = "Cut",
                        ToolTip = "Cut",
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/Cut_6523.png", UriKind.RelativeOrAbsolute))
                        },
                        ClickAction = MenuItemClickAction.DontHide
                    },
                    new RadialMenuItem
                    {
                        Header = "Paste",
                        ToolTip = "Paste",
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/Paste_6520.png", UriKind.RelativeOrAbsolute))
                        }
                    },

                    new RadialMenuItem
                    {
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/Symbols_Stop_32xLG.png", UriKind.RelativeOrAbsolute))
                        },
                        Header="Mode",
                        ToolTip = "Mode",
                        MinimumSegmentCount =2,
                        ItemsSource = new List<RadialMenuItem>
                        {
                            new RadialMenuItem
                            {

                                // No ClickAction is set on the child items, so whether item_Click
                                // hides the window after them depends on the control's default
                                // value.
                                Header="Write",
                                ToolTip = "Write",

                            },
                            new RadialMenuItem
                            {
                                Header="Draw",
                                ToolTip = "Draw",
                            }
                        }
                    },


                    new RadialMenuItem
                    {
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/setup_v_32x.png", UriKind.RelativeOrAbsolute))
                        },
                        Header="On/Off",
                        ToolTip = "Switch",
                        MinimumSegmentCount =2,
                        ItemsSource = new List<RadialMenuItem>
                        {
                            new RadialMenuItem
                            {
                                Header = "On",
                                ToolTip = "IMEOn",

                            },
                            new RadialMenuItem
                            {
                                Header = "Off",
                                ToolTip = "IMEOff",
                            }
                        }
                    },

                    new RadialMenuItem
                    {
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/globe_32xMD.png", UriKind.RelativeOrAbsolute))
                        },
                        Header="Language",
                        ToolTip = "Language",
                        MinimumSegmentCount =3,

                        ItemsSource = new List<RadialMenuItem>
                        {
                            new RadialMenuItem
                            {
                                    Header = "English",
                                    ToolTip = "English",
                            },
                            new RadialMenuItem
                            {
                                    Header = "中文",
                                    ToolTip = "Chinese",
                            },
                            new RadialMenuItem
                            {
                                    Header = "日本語",
                                    ToolTip = "Japanese",
                            }
                        },

                    },

                    new RadialMenuItem
                    {
                        Header = "Exit",
                        ToolTip = "Exit",
                        Icon = new System.Windows.Controls.Image()
                        {
                            Source = new BitmapImage(new Uri(@"/WRITEit;component/Resources/Quit_32xMD.png", UriKind.RelativeOrAbsolute))
                        }
                    }
                }
            };

            // Only leaves are wired: an item with children gets no handler itself, and just one
            // level is walked, so a grandchild added later would never raise RadialMenuItemClick.
            // The foreach cast also throws if a non-RadialMenuItem is ever placed in Items.
            foreach (RadialMenuItem item in radialMenu.Items)
            {
                if (item.HasItems)
                {
                    // Children were supplied through ItemsSource rather than Items, so they are
                    // enumerated from there; HasItems is what tells the two branches apart.
                    foreach (RadialMenuItem it in item.ItemsSource)
                    {
                        it.Click += new RoutedEventHandler(item_Click);
                    }
                }
                else
                {
                    item.Click += new RoutedEventHandler(item_Click);
                }
            }

            return radialMenu;
        }
        /// <summary>
        /// Click an item in the menu, hide the menu, raise event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void item_Click(object sender, RoutedEventArgs e)

        {
            RadialMenuItem item = sender as RadialMenuItem;
            MenuItemArgs arg = new MenuItemArgs(item);
            // The event is raised before any Hide, so subscribers run while the window is still
            // visible and see the exact RadialMenuItem that was clicked.
            RadialMenuItemClick(this, arg);
            // For example, a click on Copy (DontHide) keeps the window shown for another command,
            // while Paste or Exit falls through to Hide.
            if (item.ClickAction != MenuItemClickAction.DontHide)
            {
                // Hide rather than Close keeps the window object usable, so showWindow can bring
                // it back later.
                Hide();
            }
        }
        /// <summary>
        /// Hide the menu when the menu is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void radialMenu_Closed(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        /// <summary>
        /// Show the menu at a specified location.
        /// </summary>
        /// <param name="x">World x position of the menu</param>
        /// <param name="y">World y position of the menu</param>
        public void showWindow(double x, double y)
        {
            // x and y become the window's top-left corner as given, not its centre, and replace
            // the default position set in the constructor.
            this.Left = x;
            this.Top = y;
            // Only the window is shown here; opening the radial menu is a separate step through
            // Open.
            this.Show();
        }
        /// <summary>
        /// If the flyout menu is open.
        /// </summary>
        /// <returns>True if is open.</returns>
        public bool isOpen()
        {
            // Reports the menu's own open state, which can differ from whether the window is
            // visible.
            return radialMenu.IsOpen;
        }
        /// <summary>
        /// Open the flyout menu.
        /// </summary>
        public void Open()
        {
            radialMenu.IsOpen = true;
        }
        /// <summary>
        /// Close the flyout menu.
        /// </summary>
        public void CloseMenu()
        {
            radialMenu.IsOpen = false;
        }
        /// <summary>
        /// Calculate distance between two points.
        /// </summary>
        /// <param name="newpoint">One point.</param>
        /// <param name="previouspoint">Another point.</param>
        /// <returns>Distance between the two ponits.</returns>
        private double Distance(Point newpoint, Point previouspoint)
        {
            return Math.Sqrt(Math.Pow(Math.Abs(newpoint.X - previouspoint.X), 2) + Math.Pow(Math.Abs(newpoint.Y - previouspoint.Y), 2));
        }
    }

    /// <summary>
    /// Carries the clicked RadialMenuItem to RadialMenuItemClick subscribers. One instance is
    /// passed to every handler of the event, so a handler that replaces item through the public
    /// setter changes what later handlers see.
    /// </summary>
    public class MenuItemArgs : EventArgs
    {
        private RadialMenuItem mItem;// menu item obj.
        /// <summary>
        /// Get or set menu item obj.
        /// </summary>
        public RadialMenuItem item
        {
            get {
                return mItem;
            }
            set
            {
                mItem = value;
            }
        }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        /// <param name="item">A radial menu object.</param>
        public MenuItemArgs(RadialMenuItem item)
        {
            mItem = item;
        }
    }
}
