using System;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Core;
using RECT = com.evritra.writeanywhere.Core.Native.RECT;
using System.Windows.Threading;

namespace com.evritra.MagnifierControl
{
    /// <summary>
    /// Interaction logic for MagnifierControlWindow.xaml
    /// </summary>
    public partial class MagnifierControlWindow : Window
    {
        /// <summary>
        /// Declared as int, unlike the uint in MagnifierControl, because GetWindowLong and
        /// SetWindowLong are used here with int values.
        /// </summary>
        const int GWL_EXSTYLE = -20;
        const int WS_EX_NOACTIVATE = 0x08000000;

        MagnifierControl mControl;
        System.Windows.Rect mMagnifierSourceDips;
        double mMagnificationFactorRequested;

        //
        // Constructor
        //
        public MagnifierControlWindow(System.Windows.Rect magZone, double magFactor)
        {
            InitializeComponent();

            mMagnifierSourceDips = magZone;
            mMagnificationFactorRequested = magFactor;

            Loaded += Window_Loaded;
            // Shut down updating the magnifier control when the window closes.
            Closing += Window_Closing;

            // Pressing in the top row starts a window drag. The close button sits above this
            // canvas because of its ZIndex.
            if(moveArea != null)
                moveArea.MouseLeftButtonDown += (sender, e) => DragMove();
        }

        //
        // Close Button was clicked
        //
        public void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //
        // Stop the magnifier updating
        //
        void Window_Closing(Object sender, EventArgs e)
        {
            // Stops the timer so it no longer ticks against a window that is closing.
            mControl.stopUpdating();
        }

        //
        // Set magnifier window parameters and initialize the magnification control.
        //
        void Window_Loaded(Object sender, EventArgs e)
        {
            // Keep this window from being activated.
            System.Windows.Interop.WindowInteropHelper helper =
                new System.Windows.Interop.WindowInteropHelper(this);
            // Set on Loaded, when the HWND exists, so clicks never take focus away from the app
            // being written in.
            int ws = Native.GetWindowLong(helper.Handle, GWL_EXSTYLE);

            ws = ws | WS_EX_NOACTIVATE;
            Native.SetWindowLong(helper.Handle, GWL_EXSTYLE, ws);

            // Figure out the rect to magnify, in physical pixels
            RECT magnifierSource = new RECT();
            RECT magnifierWindow = new RECT();

            double scaleFactor = ScalingHelper.getInstance().SystemWideDPIScaleFactor;

            var displacement = 20; //spacing between image and buttons

            // Offset of the host border inside this window, in DIPs. Its Y part pushes the view
            // down by the height of the title row.
            var pageControlTransform = MagnifierControlHostElement.TranslatePoint(new System.Windows.Point(0, 0), this);

            System.Windows.Rect windowRect = new System.Windows.Rect();

            //use mMagnifierSourceRect to determine window width and height
            windowRect.Width = mMagnifierSourceDips.Width * mMagnificationFactorRequested;
            windowRect.Height = mMagnifierSourceDips.Height * mMagnificationFactorRequested;
            //centered under the text zone being magnified
            windowRect.X = mMagnifierSourceDips.X + (mMagnifierSourceDips.Width / 2) - (windowRect.Width / 2);
            // Places the view 20 DIPs below the bottom of the zone.
            windowRect.Y = mMagnifierSourceDips.Y + (mMagnifierSourceDips.Height) + displacement + pageControlTransform.Y;

            //windowRect is used to determine window constraints. It should be virtual pixels.
            magnifierWindow.Left = (int)(windowRect.Left * scaleFactor);
            magnifierWindow.Top = (int)(windowRect.Top * scaleFactor);
            magnifierWindow.Right = (int)(windowRect.Right * scaleFactor);
            magnifierWindow.Bottom = (int)(windowRect.Bottom * scaleFactor);

            this.Left = windowRect.Left - MagnifierControlHostElement.BorderThickness.Left - pageControlTransform.X;
            // Moves the window up and left by the border and the title row, so the hosted view
            // itself lands at windowRect.
            this.Top = windowRect.Top - MagnifierControlHostElement.BorderThickness.Top - mGrid.RowDefinitions[0].ActualHeight;
            this.Width = windowRect.Width + MagnifierControlHostElement.BorderThickness.Left + MagnifierControlHostElement.BorderThickness.Right;
            this.Height = windowRect.Height + MagnifierControlHostElement.BorderThickness.Top + MagnifierControlHostElement.BorderThickness.Bottom + mGrid.RowDefinitions[0].ActualHeight;

            //mMagnifierSource rect should be physical pixels
            magnifierSource.Left = (int)(mMagnifierSourceDips.Left * scaleFactor);
            magnifierSource.Top = (int)(mMagnifierSourceDips.Top * scaleFactor);
            magnifierSource.Right = (int)(mMagnifierSourceDips.Right * scaleFactor);
            magnifierSource.Bottom = (int)(mMagnifierSourceDips.Bottom * scaleFactor);

            //create and add the magnifier control
            mControl = new MagnifierControl(magnifierWindow, magnifierSource, mMagnificationFactorRequested);
            MagnifierControlHostElement.Child = mControl;
            mControl.startUpdating();
        }
    }
}
