/*
 * Lays out one group of play-history records as CourseItemControl cards. On Loaded, the first
 * record fills the year and month-day labels and goes into panelFirst. Any further records go into
 * panelCourse, under a separator that is made visible. PlayRecordItem must be set before the
 * control loads.
 */
using Elrivio.Entity;
using Elrivio.wpf.Play;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Elrivio.wpf.Play.ElrivioControl.PlayRecord
{
    /// <summary>
    /// FirstItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class FirstItemControl : UserControl
    {
        private ILog logger = log4net.LogManager.GetLogger(typeof(FirstItemControl));
        /// <summary>
        /// A null list makes each method throw NullReferenceException, which each one catches and
        /// logs; an empty list adds no cards.
        /// </summary>
        public List<VideoPlayRecord> PlayRecordItem { get; set; }

        public FirstItemControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }

        private void RegistrationEvent()
        {
            this.Loaded += FirstItemControl_Loaded;
        }

        void FirstItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both checks run: one record fills only panelFirst, and two or more fill both
                // panels.
                if (PlayRecordItem.Count > 0)
                {
                    LoadFirstCourse();
                }

                if (PlayRecordItem.Count > 1)
                {
                    LoadOtherCourse();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

        }

        public void SetSeparate()
        {
            try
            {
                // With exactly one record, the separator and the empty panelCourse are shown at a
                // fixed height of 15, as spacing under the first card; for any other count nothing
                // changes.
                if (PlayRecordItem.Count == 1)
                {
                    lblSeparate.Visibility = Visibility.Visible;
                    panelCourse.Visibility = Visibility.Visible;
                    panelCourse.Height = 15;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadFirstCourse()
        {
            try
            {
                // Both labels come from the first record only: the year followed by 年, and the
                // date formatted as MM-dd.
                lblYear.Content = PlayRecordItem[0].PlayDate.Year + "年";
                lblMonth.Content = PlayRecordItem[0].PlayDate.ToString("MM-dd");

                CourseItemControl itemControl = new CourseItemControl();
                itemControl.VerticalAlignment = VerticalAlignment.Top;
                itemControl.PlayRecord = PlayRecordItem[0];
                panelFirst.Children.Add(itemControl);

            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void LoadOtherCourse()
        {
            try
            {
                lblSeparate.Visibility = Visibility.Visible;
                panelCourse.Visibility = Visibility.Visible;
                for (int i = 1; i < PlayRecordItem.Count; i++)
                {

                    CourseItemControl itemControl = new CourseItemControl();
                    itemControl.PlayRecord = PlayRecordItem[i];
                    // Only the last card gets a bottom margin. With three records, index 1 gets
                    // top 15 only, and index 2 gets top and bottom 15.
                    if (i + 1 == PlayRecordItem.Count)
                    {
                        itemControl.Margin = new Thickness(0, 15, 0, 15);
                    }
                    else
                    {
                        itemControl.Margin = new Thickness(0, 15, 0, 0);
                    }

                    panelCourse.Children.Add(itemControl);
                }


            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
