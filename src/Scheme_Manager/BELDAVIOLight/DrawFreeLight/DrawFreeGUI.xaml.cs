/*
 * Shows a WPF dialog that previews a device as a rectangle scaled to fit 200 units. The user picks
 * a face view and a rotation, and on confirm the dialog closes and builds a BlockItself from the
 * chosen dimensions. The constructors store the dimensions and device details and draw the front
 * view. The view buttons call GetViewForRack with the three dimensions in a different order, and
 * it records them in _x, _y and _z. The rotation buttons set _vertical, which decides whether _x
 * and _y trade places when the block is created.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;

namespace Scheme_Manager.BELDAVIOLight.DrawFreeLight
{
    public partial class DrawFreeGUI : Window
    {
        private double _width;
        private double _height;
        private double _depth;

        /// <summary>
        /// Holds the dimensions last passed to GetViewForRack, in on-screen width, height and depth
        /// order. BTN_Add_Free_Click reads them.
        /// </summary>
        private double _x;
        private double _y;
        private double _z;

        /// <summary>
        /// Holds the scaled preview size. It is updated only when a dimension exceeds 200.
        /// </summary>
        private double _rx;
        private double _ry;
        private double _rz;

        private string _model;
        private string _sysname;
        private string _ip;
        private string _power;

        /// <summary>
        /// Set to true only by the -90 and 90 degree rotations.
        /// </summary>
        private bool _vertical = false;
        /// <summary>
        /// When this is null, the BlockItself constructor without a location is used.
        /// </summary>
        private string _location = null;

        /// <summary>
        /// Only the first constructor assigns these. After the location constructor they stay null
        /// and are passed to BlockItself as null.
        /// </summary>
        Transaction tr;
        Document doc;

        public DrawFreeGUI(double width, double height, double depth, string selectedSYSNAME, string selectedMODEL, string ip, string power, string title, Transaction _tr, Document _doc)
        {
            InitializeComponent();

            Title = title;
            this.Main_Canvas.LayoutTransform = new RotateTransform(0);

            _width = width;
            _height = height;
            _depth = depth;

            _model = selectedMODEL;
            _sysname = selectedSYSNAME;
            _ip = ip;
            _power = power;

            TB_Sysname.Text = selectedSYSNAME;
            TB_Model.Text = selectedMODEL;

            GetViewForRack(_width, _height, _depth);

            tr = _tr;
            doc = _doc;
        }

        public DrawFreeGUI(double width, double height, double depth, string selectedSYSNAME, string selectedMODEL, string ip, string power, string title, string location)
        {
            InitializeComponent();

            Title = title;
            this.Main_Canvas.LayoutTransform = new RotateTransform(0);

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

            GetViewForRack(_width, _height, _depth);
        }

        /// <summary>
        /// If all three values are at most 200, the rectangle uses them unscaled. Otherwise the
        /// largest value is scaled to 200 and the others shrink by the same factor. For example,
        /// 600, 300, 100 gives a factor of 3 and a 200 by 100 rectangle. The early return leaves
        /// _rx and _ry unchanged.
        /// </summary>
        public void GetViewForRack(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;

            if (x <= 200 && y <= 200 && z <= 200)
            {
                rec.Width = x;
                rec.Height = y;
                return;
            }

            // && binds tighter than ||, so each test means "this value is the largest" in either
            // order of the other two. When values tie, a later branch overwrites an earlier one
            // with the same result.
            if (x >= y && y >= z || x >= z && z >= y)
            {
                double param = x / 200;
                _rx = 200;
                _ry = y / param;
            }

            if (y >= x && x >= z || y >= z && z >= x)
            {
                double param = y / 200;
                _ry = 200;
                _rx = x / param;
            }

            // When depth is largest, neither side reaches 200, because both are divided by z /
            // 200.
            if (z >= x && x >= y || z >= y && y >= x)
            {
                double param = z / 200;
                _ry = y / param;
                _rx = x / param;
            }

            rec.Width = _rx;
            rec.Height = _ry;
        }

        /// <summary>
        /// Each view change calls this first, so a new face always starts at 0 degrees with
        /// _vertical cleared and the 0 degree option checked.
        /// </summary>
        public void SetStartPositionOfCanvas()
        {
            Main_Canvas.LayoutTransform = new RotateTransform(0);
            RB_Rotation_0.IsChecked = true;
            _vertical = false;
        }

        private void RB_minus90_click(object sender, RoutedEventArgs e)
        {
            Main_Canvas.LayoutTransform = new RotateTransform(-90.0f);
            _vertical = true;
        }

        private void RB_0_click(object sender, RoutedEventArgs e)
        {
            Main_Canvas.LayoutTransform = new RotateTransform(0.0f);
            _vertical = false;
        }

        private void RB_90_click(object sender, RoutedEventArgs e)
        {
            Main_Canvas.LayoutTransform = new RotateTransform(90.0f);
            _vertical = true;
        }

        /// <summary>
        /// A 180 degree turn keeps the width and height axes, so _vertical stays false.
        /// </summary>
        private void RB_180_click(object sender, RoutedEventArgs e)
        {
            Main_Canvas.LayoutTransform = new RotateTransform(180.0f);
            _vertical = false;
        }

        /// <summary>
        /// Front and Rear both preview width by height. Top and Bottom preview width by depth, and
        /// the two sides preview depth by height.
        /// </summary>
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

        /// <summary>
        /// Each stored dimension is divided by 10. When _vertical is set, the first two arguments
        /// trade places. For example, Top view of 600 wide, 400 high, 300 deep gives _x 600, _y
        /// 300, _z 400. A 90 degree turn then passes 30, 60, 40.
        /// </summary>
        private void BTN_Add_Free_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (_location == null)
            {
                if (_vertical == true)
                {
                    BlockItself blockItself = new BlockItself(_y / 10, _x / 10, _z / 10, _model, _sysname, _ip, _power, this.tr, this.doc);
                }
                else
                {
                    BlockItself blockItself = new BlockItself(_x / 10, _y / 10, _z / 10, _model, _sysname, _ip, _power, this.tr, this.doc);
                }
            }
            else
            {
                if (_vertical == true)
                {
                    BlockItself blockItself = new BlockItself(_y / 10, _x / 10, _z / 10, _model, _sysname, _ip, _power, _location, this.tr, this.doc);
                }
                else
                {
                    BlockItself blockItself = new BlockItself(_x / 10, _y / 10, _z / 10, _model, _sysname, _ip, _power, _location, this.tr, this.doc);
                }
            }
        }
    }
}
