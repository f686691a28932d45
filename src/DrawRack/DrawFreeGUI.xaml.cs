/*
 * Shows a scaled rectangle preview of a device and lets the user pick which face to view and a
 * rotation. On confirmation the window closes itself and builds a BlockItself2 from the dimensions
 * of the last chosen view. Both constructors store the values from DrawFree and draw the front
 * view. The view buttons feed width, height and depth to GetViewForRack in different orders, and
 * the rotation buttons set _vertical, which decides whether the first two dimensions are swapped
 * when the block is created.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DrawRack
{
    /// <summary>
    /// Interaction logic for DrawFreeGUI.xaml
    /// </summary>
    public partial class DrawFreeGUI : Window
    {
        #region VAR

        double _width, _height, _depth;
        /// <summary>
        /// The unscaled dimensions of the view last drawn, in the order GetViewForRack received
        /// them; these, not _width/_height/_depth, are what the add button uses.
        /// </summary>
        double _x, _y, _z;
        double _rx, _ry, _rz;
        /// <summary>
        /// True after a ±90° rotation, false after 0°, 180° or any view change.
        /// </summary>
        bool _vertical = false;
        /// <summary>
        /// _location stays null unless the constructor taking a location is used; the add button
        /// branches on that null.
        /// </summary>
        string _model, _sysname, _ip, _power, _location = null;
        System.Collections.Generic.List<string> _options, _hard_options;

        #endregion

        #region INITIALIZE

        public DrawFreeGUI(double width, double height, double depth, string selectedSYSNAME, string selectedMODEL, string ip, string power, string title, List<string> options, List<string> hard_options)
        {
            InitializeComponent();
            Title = title;
            Main_Canvas.LayoutTransform = new RotateTransform(0);
            _width = width;
            _height = height;
            _depth = depth;
            _model = selectedMODEL;
            _sysname = selectedSYSNAME;
            _ip = ip;
            _power = power;
            TB_Sysname.Text = selectedSYSNAME;
            TB_Model.Text = selectedMODEL;
            _options = options;
            _hard_options = hard_options;

            GetViewForRack(_width, _height, _depth);
        }

        public DrawFreeGUI(double width, double height, double depth, string selectedSYSNAME, string selectedMODEL, string ip, string power, string title, string location, List<string> options, List<string> hard_options)
        {
            InitializeComponent();
            Title = title;
            Main_Canvas.LayoutTransform = new RotateTransform(0);
            _width = width;
            _height = height;
            _depth = depth;
            _model = selectedMODEL;
            _sysname = selectedSYSNAME;
            _ip = ip;
            _power = power;
            _location = location;
            TB_Sysname.Text = selectedSYSNAME;
            TB_Model.Text = selectedMODEL;
            _options = options;
            _hard_options = hard_options;
            GetViewForRack(_width, _height, _depth);
        }

        // drawing rack item on the canvas
        public void GetViewForRack(double x, double y, double z)
        {
            // Only x and y are drawn; z matters only for scaling. When any value exceeds 200, the
            // largest is scaled to 200 and the drawn sides keep their ratio: x=400, y=100, z=50
            // gives factor 2 and a 200 by 50 rectangle, while x=100, y=50, z=500 gives factor 2.5
            // and 40 by 20. Ties can match more than one branch, but each gives the same sizes.
            _x = x; _y = y; _z = z;
            if ((x > 200) || (y > 200) || (z > 200))
            {
                if ((x >= y) && (y >= z) || (x >= z) && (z >= y))
                {
                    double _f = x / 200;
                    _rx = 200;
                    _ry = y / _f;
                }

                if ((y >= x) && (x >= z) || (y >= z) && (z >= x))
                {
                    double _f = y / 200;
                    _ry = 200;
                    _rx = x / _f;
                }

                if ((z >= x) && (x >= y) || (z >= y) && (y >= x))
                {
                    double _f = z / 200;
                    _ry = y / _f;
                    _rx = x / _f;
                }

                rec.Width = _rx;
                rec.Height = _ry;
            }

            else
            {
                // Values up to 200 are drawn at their own size.
                rec.Width = x;
                rec.Height = y;
            }
        }

        #endregion

        #region RADIOBUTTONS

        // bring to initial position the rack view
        public void SetStartPositionOfCanvas()
        {
            // Changing the view resets the rotation to 0°, so _vertical is false afterwards too.
            Main_Canvas.LayoutTransform = new RotateTransform(0);
            RB_Rotation_0.IsChecked = true;
            _vertical = false;
        }

        /// <summary>
        /// The ±90° rotations turn the canvas on its side, so _vertical tells the add button to
        /// swap the first two dimensions.
        /// </summary>
        private void RB_minus90_click(object sender, RoutedEventArgs e)
        {
            var temp = new RotateTransform();
            temp.Angle = -90;
            Main_Canvas.LayoutTransform = temp;
            _vertical = true;
        }

        private void RB_0_click(object sender, RoutedEventArgs e)
        {
            var temp = new RotateTransform();
            temp.Angle = 0;
            Main_Canvas.LayoutTransform = temp;
            _vertical = false;
        }

        private void RB_90_click(object sender, RoutedEventArgs e)
        {
            var temp = new RotateTransform();
            temp.Angle = 90;
            Main_Canvas.LayoutTransform = temp;
            _vertical = true;
        }

        private void RB_180_click(object sender, RoutedEventArgs e)
        {
            var temp = new RotateTransform();
            temp.Angle = 180;
            Main_Canvas.LayoutTransform = temp;
            _vertical = false;
        }

        private void RB_Front_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_width, _height, _depth);
        }

        private void RB_Rear_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_width, _height, _depth);
        }

        /// <summary>
        /// Top and bottom show width by depth, the side views show depth by height, and front and
        /// rear show width by height.
        /// </summary>
        private void RB_Top_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_width, _depth, _height);
        }

        private void RB_Bottom_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_width, _depth, _height);
        }

        private void RB_LS_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_depth, _height, _width);
        }

        private void RB_RS_click(object sender, RoutedEventArgs e)
        {
            SetStartPositionOfCanvas();
            GetViewForRack(_depth, _height, _width);
        }

        #endregion

        #region MAIN GET_BUTTON

        private void BTN_Add_Free_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before the block is built, so the dialog is gone while
            // BlockItself2 is constructed.
            Close();
            if (_location == null)
            {
                // Each dimension is divided by 10, and when vertical x and y trade places: a 400
                // by 100 view rotated 90° passes 10, then 40.
                if (_vertical) { BlockItself2 devices = new BlockItself2(_y / 10, _x / 10, _z / 10, _model, _sysname, _ip, _power, _options, _hard_options); }
                else { BlockItself2 devices = new BlockItself2(_x / 10, _y / 10, _z / 10, _model, _sysname, _ip, _power, _options, _hard_options); }
            }
            else
            {
                if (_vertical) { BlockItself2 devices = new BlockItself2(_y / 10, _x / 10, _z / 10, _model, _sysname, _ip, _power, _location, _options, _hard_options); }
                else { BlockItself2 devices = new BlockItself2(_x / 10, _y / 10, _z / 10, _model, _sysname, _ip, _power, _location, _options, _hard_options); }
            }
        }

        #endregion

    }
}
