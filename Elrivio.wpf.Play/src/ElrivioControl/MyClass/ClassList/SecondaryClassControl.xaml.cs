/*
 * Shows one sub-class row inside an expanded class row and opens that class's course view. The
 * parent row fills the string properties before adding the row. The Loaded handler copies the name
 * and teacher into labels. The study button builds a course detail control from the properties and
 * hands it to GloadEvent.UserControlSwitchHandle. When a new-version id is present, a version
 * dialog chooses which id the course opens under.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elrivio.Entity;
using Elrivio.wpf.Play.MessageBox;
using Elrivio.Comm;
using log4net;

namespace Elrivio.wpf.Play.ElrivioControl.MyClass.ClassList
{
    /// <summary>
    /// SecondaryClassControl.xaml 的交互逻辑
    /// </summary>
    public partial class SecondaryClassControl : UserControl
    {
        /// <summary>
        /// Id of the class row this sub-class sits under; for a class that is not combined it
        /// equals ClassId, and the study button stores it as the class to reopen.
        /// </summary>
        public string myClassId { get; set; }
        public string ClassName { get; set; }
        public string ClassId { get; set; }
        /// <summary>
        /// New-version class id; empty or "0" skips the version dialog in BtnStudy_Click.
        /// </summary>
        public string NewClassId { get; set; }
        public string EndTime { get; set; }
        public string Coverpic { get; set; }
        public string TeacherName { get; set; }
        public string CourseNum { get; set; }
        private ILog logger = LogManager.GetLogger(typeof(SecondaryClassControl));
        public SecondaryClassControl()
        {
            InitializeComponent();
            RegistrationEvent();
        }
        private void RegistrationEvent()
        {
            btnStudy.Click += BtnStudy_Click;
            this.Loaded += SecondaryClassControl_Loaded;
        }

        /// <summary>
        /// Labels are filled only here, so the properties must be set before the row is added to
        /// the panel; changing them afterwards does not update the labels.
        /// </summary>
        private void SecondaryClassControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSecondaryClass();
        }
        /// <summary>
        /// 进入学习界面
        /// </summary>
        private void BtnStudy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The parent class is remembered so that this class list reopens with it expanded.
                Gload.GetInstance().MyClassId = myClassId;
                this.lblClassName.Focus();
                var courseClassControl = new Elrivio.wpf.Play.ElrivioControl.MyClass.CourseDetails.CourseClassControl();
                courseClassControl.Width = this.Width;
                courseClassControl.EndTime = EndTime;
                // The detail view always gets the parent id, class name and shared end time, while
                // the id it opens under is chosen below.
                courseClassControl.ParentClassid = myClassId;
                courseClassControl.MyClassName = ClassName;
                // A missing new-version id or a value of "0" means only the old version exists, so
                // the course opens with no version prompt.
                if (string.IsNullOrEmpty(NewClassId) || NewClassId == "0")
                {
                    //处理同意二级页面重复加载问题
                    courseClassControl.Name = "CourseClassControl" + (ClassId ?? "");
                    courseClassControl.Id = ClassId;
                    GloadEvent.UserControlSwitchHandle(courseClassControl);
                }
                else if (NewClassId != "0")
                {
                    Elrivio.wpf.Play.MessageBox.EditionMsgFrm frm = new MessageBox.EditionMsgFrm();
                    frm.Owner = Gload.GetInstance().MainFrm;
                    var dialogResult = frm.ShowDialog();
                    // Closing the version dialog without confirming opens nothing.
                    if (dialogResult.Value)
                    {
                        // Version 1 opens the course under its new-version id. Any other choice
                        // opens it under the old class id.
                        if (frm.Version == 1)
                        {
                            //新版
                            courseClassControl.Id = NewClassId;
                            GloadEvent.UserControlSwitchHandle(courseClassControl);
                        }
                        else
                        {
                            //旧版
                            courseClassControl.Id = ClassId;
                            GloadEvent.UserControlSwitchHandle(courseClassControl);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure is only logged, and the remembered parent class id set at the start
                // of the click stays changed.
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 副班级界面加载
        /// </summary>
        private void LoadSecondaryClass()
        {
            try
            {
                lblClassName.Text = ClassName;
                lblClassName.ToolTip = ClassName;
                lblTeacherNamme.Content = TeacherName;

            }
            catch (Exception EX)
            {
                // A failure here is logged, and any label after the failing assignment keeps its
                // earlier content.
                logger.Error(EX);
            }
        }

    }
}
