/*
 * Renders one year's row in the version picker: a label with the year and one button per teacher
 * version of that year. The owner sets VersionYears, Year and Teacher before the control loads.
 * Loaded builds the buttons and highlights the one matching the current year and teacher. A click
 * unpacks the class and teacher ids from the button's Tag and raises VersionChoiceEvent. The owner
 * then calls ClearVersion on every row, so only the picked button stays highlighted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Elrivio.Entity;

namespace Elrivio.wpf.Play.SwitchVersion.Control
{
    /// <summary>
    /// VersionItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class VersionItemControl : UserControl
    {
        #region Attribute
        private log4net.ILog logger = log4net.LogManager.GetLogger(typeof(VersionItemControl));

        #endregion

        #region Property
        /// <summary>
        /// Must be set before Loaded. If it is null, the handler throws, logs the error and leaves
        /// the row empty.
        /// </summary>
        public Years VersionYears { get; set; }
        /// <summary>
        /// Year and Teacher only decide which button starts highlighted.
        /// </summary>
        public string Year { get; set; }

        public string Teacher { get; set; }
        #endregion

        #region C&D
        public VersionItemControl()
        {
            InitializeComponent();

            RegistrationEvent();
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// 页面事件注册
        /// </summary>
        private void RegistrationEvent()
        {
            this.Loaded += new RoutedEventHandler(VersionItemControl_Loaded);
        }
        private void VersionItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Yearth "2015" becomes "2015年". ClearVersion rebuilds this same text to tell
                // whether a pick belongs to this row.
                lblYear.Content = VersionYears.Yearth + "年";
                VersionYears.Teacher.ForEach(x =>
                {
                    Button btn = new Button();
                    btn.BorderThickness = new Thickness(0);
                    btn.Content = x.VersionTitle;
                    // Packs both ids into the Tag as "classId_teacherId", which Btn_Click later
                    // splits back apart.
                    btn.Tag = x.MyClassId + "_" + x.TeacherId.ToString();
                    btn.Cursor = System.Windows.Input.Cursors.Hand;
                    btn.Style = (Style)Application.Current.Resources["ButtonDisableBackground"];
                    btn.HorizontalAlignment = HorizontalAlignment.Left;
                    btn.Margin = new Thickness(0, 0, 5, 0);

                    btn.Click += new RoutedEventHandler(Btn_Click);
                    // The match is on year equality plus Teacher appearing anywhere in the title.
                    // An empty Teacher matches every title of that year. A null Teacher makes
                    // IndexOf throw, which is caught, so no further buttons are added.
                    if (VersionYears.Yearth == Year && x.VersionTitle.IndexOf(Teacher) > -1)
                    {
                        #region

                        var myImageBrush = new ImageBrush();
                        myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_org.png"));
                        btn.Background = myImageBrush;
                        btn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
                        // Each button is sized to its background image, so highlighted and plain
                        // buttons can differ in size if the images do.
                        btn.Width = myImageBrush.ImageSource.Width;
                        btn.Height = myImageBrush.ImageSource.Height;
                        #endregion
                    }
                    else
                    {
                        #region

                        // The plain look set here leaves Foreground at its style value, while
                        // ClearVersion sets it to #000000 explicitly.
                        var myImageBrush = new ImageBrush();
                        myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_gray.png"));
                        btn.Background = myImageBrush;
                        btn.Width = myImageBrush.ImageSource.Width;
                        btn.Height = myImageBrush.ImageSource.Height;
                        #endregion
                    }
                    PanelControl.Children.Add(btn);
                });
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                if (btn != null)
                {
                    string tag = btn.Tag as string;
                    // Tag "c12_7" gives classId "c12" and teacherId "7". The class id must contain
                    // no underscore, or element 0 would hold only part of it.
                    string teacherId = tag.Split('_')[1];
                    string versionTitle = btn.Content.ToString();
                    string classId = tag.Split('_')[0];
                    if (VersionChoiceEvent != null)
                    {
                        // The arguments are passed in the order teacherId, versionTitle, year,
                        // classId, matching the event's declared signature.
                        VersionChoiceEvent(teacherId, versionTitle,VersionYears.Yearth, classId);
                    }

                }

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Highlights the button whose row label equals year plus "年" and whose text equals
        /// versionTitle, and resets every other button. In a row of another year, every button is
        /// reset.
        /// </summary>
        public void ClearVersion(string year, string versionTitle)
        {
            try
            {
                if (PanelControl.Children.Count > 0)
                {
                    for (int i = 0; i < PanelControl.Children.Count; i++)
                    {
                        // Every child is a Button added in Loaded, so the as-cast does not yield
                        // null here.
                        var btn = PanelControl.Children[i] as Button;
                        if (lblYear.Content.ToString() == year + "年" && btn.Content.ToString() == versionTitle)
                        {
                            #region

                            var myImageBrush = new ImageBrush();
                            myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_org.png"));
                            btn.Background = myImageBrush;
                            btn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0000"));
                            btn.Width = myImageBrush.ImageSource.Width;
                            btn.Height = myImageBrush.ImageSource.Height;
                            #endregion
                        }
                        else
                        {
                            #region

                            var myImageBrush = new ImageBrush();
                            myImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/btn_com_gray.png"));
                            btn.Background = myImageBrush;
                            btn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                            btn.Width = myImageBrush.ImageSource.Width;
                            btn.Height = myImageBrush.ImageSource.Height;
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        #endregion
        #region Event

        /// <summary>
        /// Raised with teacherId, versionTitle, year and classId when a version button is clicked.
        /// Nothing is raised when there are no subscribers.
        /// </summary>
        public event Action<string, string, string, string> VersionChoiceEvent; 
        #endregion
    }
}
