// Stand-in for Xceed's WinDatePicker (Xceed.Editors; paid library): a box showing a date in its
// display format, with a button that drops down a month calendar and a Today button.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Editors
{
    /// <summary>The names and first day of the calendar's week.</summary>
    public class WeekDaysHeader
    {
        private readonly MonthCalendar calendar_;

        internal WeekDaysHeader(MonthCalendar calendar)
        {
            calendar_ = calendar;
        }

        /// <summary>The day names to show, in the header's order from FirstDayOfWeek (the calendar shows the system's own).</summary>
        public string[] DayNames { get; set; }

        public DayOfWeek FirstDayOfWeek
        {
            get { return calendar_.FirstDayOfWeek == Day.Default ? DayOfWeek.Sunday : (DayOfWeek)(((int)calendar_.FirstDayOfWeek + 1) % 7); }
            set { calendar_.FirstDayOfWeek = (Day)(((int)value + 6) % 7); }
        }
    }

    /// <summary>The dropped-down calendar of a date picker.</summary>
    public class DatePickerCalendar : UserControl
    {
        internal readonly MonthCalendar Calendar = new MonthCalendar { MaxSelectionCount = 1 };

        internal DatePickerCalendar()
        {
            Button today = new Button { Text = "Today", Dock = DockStyle.Bottom };
            TodayButton = today;
            WeekDaysHeader = new WeekDaysHeader(Calendar);
            Calendar.Dock = DockStyle.Top;
            Controls.Add(Calendar);
            Controls.Add(today);
            Size = new Size(Calendar.Size.Width, Calendar.Size.Height + today.Height);
        }

        public Button TodayButton { get; private set; }

        public WeekDaysHeader WeekDaysHeader { get; private set; }
    }

    public class WinDatePicker : UserControl
    {
        private readonly TextBoxArea text_ = new TextBoxArea { Dock = DockStyle.Fill, ReadOnly = true };
        private readonly WinButton button_ = new WinButton { Dock = DockStyle.Right, Width = 17, ButtonType = new ButtonType(ButtonBackgroundImageType.Office2007, ButtonImageType.Office2007ComboButtonDown) };
        private readonly DatePickerCalendar calendar_ = new DatePickerCalendar();
        private readonly DropDownForm host_;
        private DateTime value_ = DateTime.Today;
        private string displayFormat_ = "d";

        public WinDatePicker()
        {
            Controls.Add(text_);
            Controls.Add(button_);
            text_.BringToFront();
            BackColor = SystemColors.Window;
            Padding = new Padding(2);
            Size calendar = calendar_.Size;
            host_ = new DropDownForm(calendar_) { Size = calendar };
            button_.Click += (s, e) => DroppedDown = !DroppedDown;
            calendar_.Calendar.DateSelected += (s, e) => { Value = e.Start; DroppedDown = false; };
            EditFormatSpecifier = "d";
            Show_();
        }

        public DatePickerCalendar DropDownControl
        {
            get { return calendar_; }
        }

        public DateTime Value
        {
            get { return value_; }
            set
            {
                value_ = value;
                calendar_.Calendar.SetDate(value);
                Show_();
            }
        }

        /// <summary>The format the date is shown in (a .NET date format).</summary>
        public string DisplayFormatSpecifier
        {
            get { return displayFormat_; }
            set { displayFormat_ = value; Show_(); }
        }

        /// <summary>The format of the date while it is edited.</summary>
        public string EditFormatSpecifier { get; set; }

        public bool DroppedDown
        {
            get { return host_.Visible; }
            set
            {
                if (value && !host_.Visible) host_.Show(this, new Point(0, Height), host_.Size);
                else if (!value && host_.Visible) host_.Hide();
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            text_.Font = Font;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) host_.Dispose();
            base.Dispose(disposing);
        }

        private void Show_()
        {
            text_.Text = value_.ToString(string.IsNullOrEmpty(displayFormat_) ? "d" : displayFormat_);
        }
    }
}
