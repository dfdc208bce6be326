/*
 * A Blazor form control that renders a text date input, an optional time input and a drop-down
 * month calendar, all wrapped in a CsInputLabel with a validation message under them. The selected
 * moment lives in Value. With ShowTimePicker set it is kept in UTC and shown in local time;
 * otherwise its clock value is shown as stored. Typed text reaches Value through the ValueText and
 * TimeValueText setters. Calendar clicks go through SetValue. Each path updates CalendarDate,
 * rebuilds the calendarDays grid through ProcessDate, and fires the change callbacks in
 * RunChangeEvents. Validate and SetAttributes turn Required and ShowValid into the Valid flag, the
 * ErrorMessage text and the wrapper's valid/invalid attributes.
 */
using Garmerio.Components.FormInput;
using Garmerio.Core.Models;
using Halide;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garmerio.Components.FormInput {
    public class CsDatePicker : CsFormControl {
        [Inject] protected IJSRuntime JS { get; set; }
        [Parameter] public string CssClass { get; set; } = "";
        [Parameter] public DateTime? DefaultValue { get; set; }
        [Parameter] public string Placeholder { get; set; } = "Enter a Date";
        [Parameter] public string TimePlaceholder { get; set; } = "Enter a Time";
        [Parameter] public bool ShowTimePicker { get; set; } = false;
        [Parameter] public bool Required { get; set; } = false;
        [Parameter] public string RequiredText { get; set; } = "";
        [Parameter] public bool ShowValid { get; set; } = false;
        [Parameter] public string ValidText { get; set; } = "All set!";
        [Parameter] public bool ShowingCalendar { get; set; } = false;

        [Parameter] public DateTime? Value { get; set; } = null;
        [Parameter] public EventCallback<DateTime?> PressEnterEvent { get; set; }
        [Parameter] public EventCallback<DateTime?> ChangeEvent { get; set; }
        [Parameter] public EventCallback<DateTime?> BlurEvent { get; set; }
        [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }
        /// <summary>
        /// Text shown in the date input. The getter formats Value through FormatDateString,
        /// converting to local time first only when a time is also picked.
        /// </summary>
        private string ValueText {
            get {
                if(Value.HasValue) {
                    return FormatDateString(ShowTimePicker ? Value.Value.ToLocalTime() : Value.Value);
                } else {
                    return "";
                }
            }
            // Accepts text that IsDate recognises directly. Failing that, it accepts text with
            // exactly four dash-separated parts and drops the first one, so "X-a-b-c" is retried
            // as "a-b-c". Any other text leaves Value untouched, but the grid is still rebuilt and
            // validation still runs.
            set {
                if(!value.IsDate()) {
                    if(value.HasValue() && value.Contains("-")) {
                        var parts = value.Split('-');
                        if(parts.Length == 4) {
                            var date = parts[1] + "-" + parts[2] + "-" + parts[3];
                            if(date.IsDate()) {
                                // When a time is picked and a value exists, the existing local
                                // time of day is appended so editing the date keeps the time.
                                if(Value.HasValue && ShowTimePicker) {
                                    Value = DateTime.Parse(date + " " + Value.Value.ToLocalTime().ToString("hh:mm:ss tt")).ToUniversalTime();
                                } else if(ShowTimePicker) {
                                    Value = DateTime.Parse(date).ToUniversalTime();
                                } else {
                                    // Parse yields an Unspecified kind, which ToLocalTime treats
                                    // as UTC and ToUniversalTime then converts back. The net
                                    // effect normally keeps the typed clock value and only marks
                                    // it as UTC.
                                    Value = DateTime.Parse(date).ToLocalTime().ToUniversalTime();
                                }
                                CheckValue();
                                // Moves the calendar to the month of the new value so the dropdown
                                // follows typed dates.
                                CalendarDate = !ShowTimePicker ? Value.Value.Date : Value.Value.ToLocalTime().Date;
                            }
                        }
                    }
                } else {
                    if(Value.HasValue && ShowTimePicker) {
                        Value = DateTime.Parse(value + " " + Value.Value.ToLocalTime().ToString("hh:mm:ss tt")).ToUniversalTime();
                    } else if(ShowTimePicker) {
                        Value = DateTime.Parse(value).ToUniversalTime();
                    } else {
                        Value = DateTime.Parse(value).ToLocalTime().ToUniversalTime();
                    }
                    CheckValue();
                    CalendarDate = !ShowTimePicker ? Value.Value.Date : Value.Value.ToLocalTime().Date;
                }
                ProcessDate();
                // Runs validation synchronously without firing the change callbacks, because a
                // property setter cannot await.
                Validate(false).GetAwaiter().GetResult();
            }
        }
        private string TimeValueText {
            get {
                if(Value.HasValue) {
                    return Value.Value.ToLocalTime().ToString("hh:mm:ss tt");
                } else {
                    return "";
                }
            }
            // Combines the local date of Value, or today's date when there is none, with the typed
            // time. The date is formatted with the current culture's short date pattern. Any parse
            // failure falls back to midnight on that same date, so Value is always set after this
            // setter runs.
            set {
                try {
                    if(Value.HasValue) {
                        Value = DateTime.Parse(Value.Value.ToLocalTime().ToString("d") + " " + value).ToUniversalTime();
                    } else {
                        Value = DateTime.Parse(DateTime.Now.ToString("d") + " " + value).ToUniversalTime();
                    }
                } catch {
                    if(Value.HasValue) {
                        Value = DateTime.Parse(Value.Value.ToLocalTime().ToString("d") + " 12:00:00 AM").ToUniversalTime();
                    } else {
                        Value = DateTime.Parse(DateTime.Now.ToString("d") + " 12:00:00 AM").ToUniversalTime();
                    }
                }
            }
        }
        /// <summary>
        /// Identifies the date input, the time input (with a "time" suffix) and, through the
        /// "-calendar" suffix, the calendar element targeted by the JavaScript class helpers.
        /// </summary>
        private Guid controlId = Guid.NewGuid();
        /// <summary>
        /// Rebuilt by SetAttributes and splatted onto the outer div. It always carries the CssClass
        /// and may add valid or invalid.
        /// </summary>
        private Dictionary<string, object> WrapperAttributes { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Any date in the month the calendar shows. ProcessDate uses only its year and month.
        /// </summary>
        [Parameter] public DateTime CalendarDate { get; set; } = DateTime.Today;
        /// <summary>
        /// Set by ProcessDate to the first day of the months on either side of the shown one.
        /// </summary>
        public DateTime? PreviousMonth { get; set; }
        public DateTime? NextMonth { get; set; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        /// <summary>
        /// Number of leading cells taken from the previous month: the weekday index of the 1st,
        /// with Sunday as 0.
        /// </summary>
        public Int32 StartDayOffset { get; set; }
        /// <summary>
        /// Grid cells in row order, always a multiple of 7. It is created in OnInitializedAsync,
        /// and ProcessDate must not run before that.
        /// </summary>
        private List<DateTime> calendarDays { get; set; }
        /// <summary>
        /// Shows RequiredText when a required value is missing, ValidText when ShowValid confirms a
        /// value, and is otherwise empty.
        /// </summary>
        private string ErrorMessage = "";
        public bool Valid { get; set; } = true;
        /// <summary>
        /// With no argument it falls back to Value, taking the same local/stored choice as the
        /// ValueText getter. It returns empty when neither exists.
        /// </summary>
        private string FormatDateString(DateTime? date = null) {
            if(!date.HasValue) {
                if(Value.HasValue) {
                    date = ShowTimePicker ? Value.Value.ToLocalTime() : Value.Value;
                }
            }
            if(date.HasValue) {
                return date.Value.DateFormat(DateFormats.MonthNameCapSpaces).ToUpper() + "-" + date.Value.DateFormat(DateFormats.Day);
            }
            return "";
        }
        /// <summary>
        /// Fills calendarDays with whole weeks. First come the leading days of the previous month,
        /// then every day of the month, then following days up to a multiple of 7. A further week
        /// is added when the grid holds fewer than 42 cells. Example: a 31-day month starting on
        /// Wednesday gives an offset of 3, so 3+31=34 cells. One more day reaches 35, and 35&lt;42
        /// adds seven, giving 42 cells in 6 rows. A 28-day month starting on Sunday stops at 35.
        /// Pass false when the caller re-renders itself.
        /// </summary>
        private void ProcessDate(bool updateState = true) {
            DateTime currentDate = new DateTime(CalendarDate.Year, CalendarDate.Month, 1);
            FirstDayOfWeek = currentDate.DayOfWeek;
            StartDayOffset = FirstDayOfWeek switch {
                DayOfWeek.Sunday => 0,
                DayOfWeek.Monday => 1,
                DayOfWeek.Tuesday => 2,
                DayOfWeek.Wednesday => 3,
                DayOfWeek.Thursday => 4,
                DayOfWeek.Friday => 5,
                DayOfWeek.Saturday => 6,
                _ => 0,
            };
            PreviousMonth = currentDate.AddMonths(-1);
            NextMonth = currentDate.AddMonths(1);
            calendarDays.Clear();
            if(StartDayOffset > 0) {
                for(int i = StartDayOffset * -1; i < 0; i++) {
                    calendarDays.Add(currentDate.AddDays(i));
                }
            }
            for(int x = 0; x < DateTime.DaysInMonth(currentDate.Year, currentDate.Month); x++) {
                calendarDays.Add(currentDate.AddDays(x));
            }
            var dow = calendarDays.Count % 7;
            int ld = DateTime.DaysInMonth(currentDate.Year, currentDate.Month);
            // ld starts at the month's length, so the first padding day is the 1st of the next
            // month.
            while(dow != 0) {
                calendarDays.Add(currentDate.AddDays(ld++));
                dow = calendarDays.Count % 7;
            }
            if(calendarDays.Count < 42) {
                var lastDate = calendarDays[calendarDays.Count - 1];
                for(int i = 1; i < 8; i++) {
                    calendarDays.Add(lastDate.AddDays(i));
                }
            }
            if(updateState) {
                StateHasChanged();
            }
        }
        public void SetAttributes() {
            WrapperAttributes.Clear();
            WrapperAttributes.Add("class", CssClass);
            // The valid marker needs ShowValid, a passing state and an actual value. It also
            // reuses ErrorMessage to display ValidText.
            if(ShowValid && Valid) {
                if(Value.HasValue) {
                    WrapperAttributes.Add("valid", "");
                    ErrorMessage = ValidText;
                }
            }
            if(!Valid) {
                WrapperAttributes.Add("invalid", "");
            }
        }
        /// <summary>
        /// Backs the header arrows and the month title. Any day inside the target month works,
        /// because only its month is used.
        /// </summary>
        public void SetCalendarMonth(DateTime value) {
            CalendarDate = value;
            ProcessDate();
        }
        /// <summary>
        /// Years before 1753 become 1753 with the same month and day. The time of day and the
        /// DateTime kind are not kept.
        /// </summary>
        public void CheckValue() {
            if(Value.HasValue) {
                if(Value.Value.Year < 1753) {
                    Value = new DateTime(1753, Value.Value.Month, Value.Value.Day);
                }
            }
        }
        /// <summary>
        /// value must be non-null because Value.Value is read right after assignment. Assigning
        /// ValueText runs its setter, which re-parses the formatted text and, when that succeeds,
        /// rewrites Value and validates. TimeValueText then reapplies the local time of day. Change
        /// callbacks fire before the calendar is hidden.
        /// </summary>
        public async Task SetValue(DateTime? value, bool closeCalendar = false) {
            Value = value;
            CheckValue();
            ValueText = FormatDateString(ShowTimePicker ? Value.Value.ToLocalTime() : Value.Value);
            if(ShowTimePicker) {
                TimeValueText = Value.Value.ToLocalTime().ToString("hh:mm:ss tt");
            }
            // Dirty comes from the base form control and marks the field as touched by the user.
            Dirty = true;
            ProcessDate(false);
            await RunChangeEvents();
            if(closeCalendar) {
                await HideCalendar();
            }
            StateHasChanged();
        }
        private void ResetState() {
            ErrorMessage = "";
            Valid = true;
            SetAttributes();
        }
        /// <summary>
        /// An empty field only has its state cleared on blur, so leaving it blank does not show the
        /// required message. Only a present value is validated here.
        /// </summary>
        protected async Task BlurHandler() {
            ProcessDate(false);
            await RunChangeEvents();
            if(Value.HasValue) {
                await Validate(false);
            } else {
                ResetState();
            }
            await BlurEvent.InvokeAsync(Value);
        }
        /// <summary>
        /// Bound to keyup. Enter reports the current value, and any other key clears the error
        /// state while the user types.
        /// </summary>
        protected async Task OnKeyPress(KeyboardEventArgs e) {
            if(e.Key == "Enter") {
                await PressEnterEvent.InvokeAsync(Value);
            } else {
                ResetState();
            }
        }
        /// <summary>
        /// ValueChanged goes first so a two-way bound parent holds the new value before ChangeEvent
        /// and the inherited OnChange, which passes the component itself, run.
        /// </summary>
        private async Task RunChangeEvents() {
            await ValueChanged.InvokeAsync(Value);
            await ChangeEvent.InvokeAsync(Value);
            await OnChange.InvokeAsync(this);
        }
        /// <summary>
        /// Passed to the label as its SetFocus callback. It focuses the date input by its id and
        /// opens the calendar.
        /// </summary>
        public async Task SetFocus() {
            await JS.InvokeVoidAsync("JsHelpers.setFocusById", controlId);
            await ShowCalendar();
        }
        public async Task ToggleCalendar() {
            ShowingCalendar = !ShowingCalendar;
            if(ShowingCalendar) {
                await ShowCalendar();
            } else {
                await HideCalendar();
            }
        }
        /// <summary>
        /// Jumps the calendar to the selected value's month, using its local date when a time is
        /// picked. Otherwise CalendarDate keeps the month last browsed. The open state is set both
        /// through the JavaScript class helper and through the class rendered from ShowingCalendar.
        /// </summary>
        public async Task ShowCalendar() {
            ShowingCalendar = true;
            if(Value.HasValue) {
                CalendarDate = !ShowTimePicker ? Value.Value.Date : Value.Value.ToLocalTime().Date;
            }
            ProcessDate();
            await JS.InvokeVoidAsync("CoreHelpers.addClass", controlId.ToString() + "-calendar", "open");
            StateHasChanged();
        }
        public async Task HideCalendar() {
            ShowingCalendar = false;
            ProcessDate();
            await JS.InvokeVoidAsync("CoreHelpers.removeClass", controlId.ToString() + "-calendar", "open");
            StateHasChanged();
        }
        /// <summary>
        /// The parameterless override from the base class always fires the change callbacks before
        /// checking.
        /// </summary>
        public override async Task<bool> Validate() {
            return await Validate(true);
        }
        /// <summary>
        /// Valid becomes false only when Required is set and Value is empty. Every other case
        /// passes, and the attributes and message are refreshed either way.
        /// </summary>
        public async Task<bool> Validate(bool refreshContent = true) {
            ResetState();
            if(refreshContent) {
                await RunChangeEvents();
            }
            if(Required) {
                if(!Value.HasValue) {
                    Valid = false;
                    ErrorMessage = RequiredText;
                }
            }
            SetAttributes();
            StateHasChanged();
            return Valid;
        }
        /// <summary>
        /// The list must exist before ValueText is assigned, because its setter calls ProcessDate.
        /// DefaultValue takes precedence over a bound Value, and only DefaultValue is pushed
        /// through the text setters.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            ResetState();
            calendarDays = new List<DateTime>();
            if(DefaultValue.HasValue) {
                Value = DefaultValue.Value;
                CheckValue();
                ValueText = FormatDateString(ShowTimePicker ? Value.Value.ToLocalTime() : Value.Value);
                if(ShowTimePicker) {
                    TimeValueText = Value.Value.ToLocalTime().ToString("hh:mm:ss tt");
                }
                ProcessDate(false);
            } else if(Value.HasValue) {
                CheckValue();
            }
            await Task.FromResult<object>(null);
        }
        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match each element and
        /// attribute across renders. The input markup itself is passed to the label as its
        /// InputTemplate fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "cs-date-picker", true);
            builder.AddAttribute(2, "cs-form-control", true);
            // AddMultipleAttributes adds the class and any valid/invalid marker from
            // SetAttributes.
            builder.AddMultipleAttributes(3, WrapperAttributes);
            builder.OpenComponent<CsInputLabel>(5);
            builder.AddAttribute(6, "Content", Content);
            builder.AddAttribute(7, "FieldName", FieldName);
            builder.AddAttribute(8, "Label", Label);
            builder.AddAttribute(9, "Help", Help);
            // Lets the label move focus into this control and open its calendar.
            builder.AddAttribute(10, "SetFocus", EventCallback.Factory.Create(this, new Func<Task>(SetFocus)));
            builder.AddAttribute(11, "Required", Required);
            builder.AddAttribute(12, "HorizontalLabelColumnWidthRem", HorizontalLabelColumnWidthRem);
            builder.AddAttribute(13, "PhabHorizontalLabelColumnWidthRem", PhabHorizontalLabelColumnWidthRem);
            builder.AddAttribute(14, "TabpHorizontalLabelColumnWidthRem", TabpHorizontalLabelColumnWidthRem);
            builder.AddAttribute(15, "TablHorizontalLabelColumnWidthRem", TablHorizontalLabelColumnWidthRem);
            builder.AddAttribute(16, "NoteHorizontalLabelColumnWidthRem", NoteHorizontalLabelColumnWidthRem);
            builder.AddAttribute(17, "DeskHorizontalLabelColumnWidthRem", DeskHorizontalLabelColumnWidthRem);
            builder.AddAttribute(18, "ElasHorizontalLabelColumnWidthRem", ElasHorizontalLabelColumnWidthRem);
            builder.AddAttribute(19, "HorizontalColGap", HorizontalColGap);
            builder.AddAttribute(20, "PhabHorizontalColGap", PhabHorizontalColGap);
            builder.AddAttribute(21, "TabpHorizontalColGap", TabpHorizontalColGap);
            builder.AddAttribute(22, "TablHorizontalColGap", TablHorizontalColGap);
            builder.AddAttribute(23, "NoteHorizontalColGap", NoteHorizontalColGap);
            builder.AddAttribute(24, "DeskHorizontalColGap", DeskHorizontalColGap);
            builder.AddAttribute(25, "ElasHorizontalColGap", ElasHorizontalColGap);
            builder.AddAttribute(26, "HorizontalRowGap", HorizontalRowGap);
            builder.AddAttribute(27, "PhabHorizontalRowGap", PhabHorizontalRowGap);
            builder.AddAttribute(28, "TabpHorizontalRowGap", TabpHorizontalRowGap);
            builder.AddAttribute(29, "TablHorizontalRowGap", TablHorizontalRowGap);
            builder.AddAttribute(30, "NoteHorizontalRowGap", NoteHorizontalRowGap);
            builder.AddAttribute(31, "DeskHorizontalRowGap", DeskHorizontalRowGap);
            builder.AddAttribute(32, "ElasHorizontalRowGap", ElasHorizontalRowGap);
            builder.AddAttribute(33, "InputTemplate", (RenderFragment)BuildInputTemplate);
            builder.CloseComponent();
            builder.CloseElement();
        }
        private void BuildInputTemplate(RenderTreeBuilder builder) {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "cs-wrapper", true);
            // A manual two-way binding. The value attribute comes from ValueText, and the change
            // binder writes typed text back through the ValueText setter. SetUpdatesAttributeName
            // tells the renderer that onchange updates value.
            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "text");
            builder.AddAttribute(40, "id", controlId);
            builder.AddAttribute(41, "placeholder", Placeholder);
            builder.AddAttribute(42, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, new Func<Task>(ShowCalendar)));
            builder.AddAttribute(43, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, new Func<Task>(BlurHandler)));
            builder.AddAttribute(44, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, new Func<KeyboardEventArgs, Task>(OnKeyPress)));
            builder.AddAttribute(45, "value", BindConverter.FormatValue(ValueText));
            builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, (string newValue) => ValueText = newValue, ValueText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "calendar-widget");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ToggleCalendar)));
            builder.AddMarkupContent(51, "<i class=\"fal fa-calendar-alt fa-fw\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            // The time input exists only with ShowTimePicker. Its change handler updates Value
            // through TimeValueText and then fires the change callbacks itself, since that setter
            // does not.
            if(ShowTimePicker) {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "cs-wrapper", true);
                builder.AddAttribute(57, "class", "time");
                builder.OpenElement(59, "input");
                builder.AddAttribute(60, "type", "text");
                builder.AddAttribute(61, "id", controlId.ToString() + "time");
                builder.AddAttribute(62, "placeholder", TimePlaceholder);
                builder.AddAttribute(63, "value", BindConverter.FormatValue(TimeValueText));
                builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async (ChangeEventArgs e) => { TimeValueText = e.Value?.ToString(); await RunChangeEvents(); }));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(66, "<span class=\"calendar-widget\"><i class=\"fal fa-clock fa-fw\"></i></span>");
                builder.CloseElement();
            }
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "cs-calendar", true);
            builder.AddAttribute(71, "class", ShowingCalendar ? "open" : "");
            builder.OpenElement(73, "table");
            builder.OpenElement(75, "thead");
            builder.OpenElement(77, "tr");
            builder.OpenElement(79, "th");
            builder.AddAttribute(80, "class", "back");
            // Header row: the left and right cells step one month back or forward, and the middle
            // title returns the calendar to the current month.
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCalendarMonth(CalendarDate.AddMonths(-1))));
            builder.AddMarkupContent(82, "<i class=\"fas fa-triangle fa-rotate-270\"></i>");
            builder.CloseElement();
            builder.OpenElement(84, "th");
            builder.AddAttribute(85, "colspan", "5");
            builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCalendarMonth(DateTime.Today)));
            builder.AddAttribute(87, "class", "month");
            builder.AddContent(88, Temporal.GetMonthName(CalendarDate, false) + " " + CalendarDate.Year.ToString());
            builder.CloseElement();
            builder.OpenElement(90, "th");
            builder.AddAttribute(91, "class", "next");
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetCalendarMonth(CalendarDate.AddMonths(1))));
            builder.AddMarkupContent(93, "<i class=\"fas fa-triangle fa-rotate-90\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(96, "<tr><th>S</th><th>M</th><th>T</th><th>W</th><th>T</th><th>F</th><th>S</th></tr>");
            builder.CloseElement();
            builder.OpenElement(98, "tbody");
            if(calendarDays.Count > 0) {
                // Steps through calendarDays one week at a time. GetRange(week, 7) relies on
                // ProcessDate always producing a multiple of 7 cells.
                for(int week = 0; week < calendarDays.Count; week += 7) {
                    int dayIndex = 0;
                    builder.OpenElement(101, "tr");
                    foreach(DateTime day in calendarDays.GetRange(week, 7)) {
                        // The value a click would set. Without a time picker it is the day's clock
                        // value marked as UTC, as the text setter does. With one, it combines the
                        // current local time of day, or midnight, and converts to UTC.
                        DateTime timeDate = !ShowTimePicker
                            ? day.ToLocalTime().ToUniversalTime()
                            : new DateTime(day.Year, day.Month, day.Day).Add(Value.HasValue ? Value.Value.ToLocalTime().TimeOfDay : TimeSpan.Zero).ToUniversalTime();
                        builder.OpenElement(104, "td");
                        // timeDate is declared inside the loop, so each cell's lambda captures its
                        // own date.
                        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SetValue(timeDate, true)));
                        // Compares against the same local or stored date the text display uses, so
                        // the highlighted cell matches the input.
                        var selected = Value.HasValue && day == (!ShowTimePicker ? Value.Value.Date : Value.Value.ToLocalTime().Date) ? "selected " : "";
                        // cornl and cornr mark the first and last cells of the final row, and dim
                        // marks days outside the shown month. Concat followed by Trim drops the
                        // trailing space.
                        var classes = new string[] {
                            day == DateTime.Today ? "today " : "",
                            selected,
                            dayIndex == 0 && week == calendarDays.Count - 7 ? "cornl " : "",
                            dayIndex == 6 && week == calendarDays.Count - 7 ? "cornr " : "",
                            day.Month != CalendarDate.Month ? "dim" : ""
                        };
                        builder.AddAttribute(106, "class", string.Concat(classes).Trim());
                        builder.AddContent(107, day.Day);
                        builder.CloseElement();
                        dayIndex++;
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Shows ErrorMessage, which holds either the required text or the valid text.
            builder.OpenElement(115, "span");
            builder.AddAttribute(116, "cs-validation-message", true);
            builder.AddContent(117, ErrorMessage);
            builder.CloseElement();
        }
    }
}
