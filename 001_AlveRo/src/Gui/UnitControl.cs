using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Welvidex.Bim.Tools.Managed;

namespace AlveRo.Gui
{
    /// <summary>
    /// Text box displaying and editing a value expressed in a unit.
    /// </summary>
    [DescriptionAttribute("Unit Control")]
    public class UnitControl : TextBox
    {                  
        #region Dependency Properties
        // Properties
        public static readonly DependencyProperty SIValueProperty = DependencyProperty.Register("SIValue", typeof(double), typeof(UnitControl), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnSIValueChanged)));
        /// <summary>
        /// The callback also fires for the changes TriggerBinding makes itself. isDuringSetValue
        /// blocks that echo, unless SIValueAllowSelfChange is set, so text that was just validated
        /// is not reformatted from the value it produced.
        /// </summary>
        private static void OnSIValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            UnitControl unitControl = dependencyObject as UnitControl;
            if (null == unitControl || (!unitControl.SIValueAllowSelfChange && unitControl.isDuringSetValue))
                return;

            // Ensure updating value while using two way binding. 
            unitControl.SetSIValue((double)eventArgs.NewValue);
        }

        // Property SIValue to represent the SIValue, should be an double
        public double SIValue
        {
            get { return (double)GetValue(SIValueProperty); }
            set { SetValue(SIValueProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so values the control pushes out through SetValue are not written
        /// back into its own text.
        /// </summary>
        public static readonly DependencyProperty SIValueAllowSelfChangeProperty = DependencyProperty.Register("SIValueAllowSelfChange", typeof(bool), typeof(UnitControl), new FrameworkPropertyMetadata(false, null));
        // Property SIValueAllowSelfChange to represent the SIValueAllowSelfChange, should be bool        
        public bool SIValueAllowSelfChange 
        { 
            get { return (bool)GetValue(SIValueAllowSelfChangeProperty); } 
            set { SetValue(SIValueAllowSelfChangeProperty, value); } 
        }

        /// <summary>
        /// For VUT_SIMPLE the integer is the value; SetInt forces the type to VUT_SIMPLE before
        /// formatting.
        /// </summary>
        public static readonly DependencyProperty IntValueProperty = DependencyProperty.Register("IntValue", typeof(int), typeof(UnitControl), new FrameworkPropertyMetadata(0, new PropertyChangedCallback(OnIntValueChanged)));   
        private static void OnIntValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            UnitControl unitControl = dependencyObject as UnitControl;
            if (null == unitControl || (!unitControl.SIValueAllowSelfChange && unitControl.isDuringSetValue))
                return;

            // Ensure updating value while using two way binding.               
            unitControl.SetInt((int)eventArgs.NewValue);
        }

        // Property IntValue to represent the IntValue, should be an int
        public int IntValue
        {
            get { return (int)GetValue(IntValueProperty); }
            set { SetValue(IntValueProperty, value); }
        }
        
        /// <summary>
        /// Changing the type replaces the visual unit and reformats the last valid value with the
        /// new unit's scale, precision and format.
        /// </summary>
        public static readonly DependencyProperty VisualUnitTypeCsProperty = DependencyProperty.Register("Type", typeof(VisualUnitTypeCs), typeof(UnitControl), new FrameworkPropertyMetadata(VisualUnitTypeCs.VUT_DISTANCE, new PropertyChangedCallback(OnControlTypeChanged)));
        // Property Type to represent the visual unit type of the control
        public VisualUnitTypeCs Type
        {
            get { return (VisualUnitTypeCs)GetValue(VisualUnitTypeCsProperty); }
            set { SetValue(VisualUnitTypeCsProperty, value); }
        }
        // Property change callback to re-initialize the control
        private static void OnControlTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            UnitControl unitControl = dependencyObject as UnitControl;
            if (null != unitControl) unitControl.InitVisualUnit();
        }
        #endregion
        #region RoutedEvents

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UnitControl));

        // Provide CLR accessors for assigning an event handler
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        // This method raises ValueChangedEvent event
        private void RaiseValueChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(UnitControl.ValueChangedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion RoutedEvents

        /// <summary>
        /// Visual interface for rendering unit.
        /// should have dependency property to bind
        /// </summary>
        protected VisualUnitCs visualUnitCs;

        /// <summary>
        /// Initialize necessary values
        /// </summary>
        public UnitControl()
        { 
            // The visual unit must exist before any formatting, because Refresh inside this call
            // formats text through it.
            this.InitVisualUnit();

            // Binds Style to the implicit TextBox style, so the control looks like a plain TextBox
            // instead of looking up a style keyed on UnitControl.
            this.SetResourceReference(System.Windows.Controls.TextBox.StyleProperty, typeof(System.Windows.Controls.TextBox));
            this.VerticalContentAlignment = VerticalAlignment.Center;
            this.LostFocus += LostFocusEventHandler;
            this.GotFocus += GotFocusEventHandler;
            PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDownEventHandler;
            this.KeyUp += OnKeyUp;
        }

        /// <summary>
        /// Display value
        /// </summary>
        protected double valueSI = 0;        
        /// <summary>
        /// Screen value
        /// </summary>
        protected double valueVisualisation = 0;
        /// <summary>
        /// //Imperial value
        /// </summary>
        protected string textImperial = "";

        /// <summary>
        /// Precision, number of decimals for which we want to have rouding.
        /// </summary>
        protected int precision = 0;

        /// <summary>
        /// Last validated SI value validated as SI, stored for beeter user experience.
        /// </summary>
        protected double lastValidSIValue = 0;

        /// <summary>
        /// Last validated text, for better user experience.
        /// </summary>
        protected string lastValidText = "";

        /// <summary>
        /// The last typed value in SI if valid and text - so,not necessarily the same as SIvalue
        /// </summary>
        protected double lastValidTypedValue = 0;

        /// <summary>
        /// The last typed value in text
        /// </summary>
        protected string lastValidTypedText = "";

        /// <summary>
        /// Boolean value to allow update of int if it changes to double for example.
        /// </summary>
        protected bool isDuringSetValue = false;

        /// <summary>
        /// Called on LostFocus event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void LostFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // The value is committed and ValueChanged raised only for a real change; otherwise the
            // text is only re-validated, which restores the last valid text, for example dropping
            // stray spaces.
            if(HasChanged())
            {
                this.TriggerBinding();
                RaiseValueChangedEvent();
            }
            else
                GetAndValidateSIValue();
        }

        /// <summary>
        /// if decimal separator is set to ',' and string typed contains '.' or reverse, replace them.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnKeyUp(object sender, KeyEventArgs e)
        {
            String strDecimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // For example, with the culture separator "," the typed "2.5" becomes "2,5". The
            // replacement keeps the length, so the saved caret position stays valid after Text is
            // reassigned.
            if (!string.IsNullOrEmpty(Text) && ((Text.Contains(".") && (strDecimalSeparator.Equals(","))) | (Text.Contains(",") && (strDecimalSeparator.Equals(".")))))
            {
                int position = SelectionStart;
                if (strDecimalSeparator.Equals("."))
                    Text = Text.Replace(",", strDecimalSeparator);
                else if (strDecimalSeparator.Equals(","))
                    Text = Text.Replace(".", strDecimalSeparator);
                SelectionStart = position;
            }
            
        }

        /// <summary>
        /// Method that trigger binding setting the SIValues bound.
        /// </summary>
        public void TriggerBinding()
        {
            Double dValue = GetAndValidateSIValue();

            // The flag keeps the change callbacks from reformatting while the bound values are
            // written. The int is written before the double so both targets agree when SIValue
            // observers run.
            isDuringSetValue = true;
            if (this.Type == VisualUnitTypeCs.VUT_SIMPLE)
                this.SetValue(UnitControl.IntValueProperty, (int)dValue);

            this.SetValue(UnitControl.SIValueProperty, dValue);
            
            isDuringSetValue = false;
        }

        /// <summary>
        /// Update SI Value of the unit control, with display value computation and validations.
        /// </summary>
        /// <param name="newSIValue">New SI Value.</param>
        public void SetSIValue(double newSIValue)
        {
            if (null == visualUnitCs) return;

            string strScaleName = "";
            double dMetricsFactor = 11;
            visualUnitCs.GetScaleName(ref strScaleName);
            visualUnitCs.GetPrecision(ref precision);
            visualUnitCs.GetMetricsFactor(ref dMetricsFactor);
            // A non-empty scale name gets a leading space, for example "mm" becomes " mm".
            strScaleName = (strScaleName.Length > 0) ? " " + strScaleName : "";

            #region Process valueSI
            // Treat all invalid cases.
            if (double.IsNaN(newSIValue))
                lastValidText = GenerateVarianceText(strScaleName, precision);
            else if (Type == VisualUnitTypeCs.VUT_SIMPLE && newSIValue == int.MinValue)
                lastValidText = "*";
            else
            {
                //upper limit                
                newSIValue = Math.Min(Max, newSIValue);
                //lower limit
                newSIValue = Math.Max(Min, newSIValue);

                // Clamping happened just above. NaN and the int.MinValue sentinel skip it and are
                // stored unchanged, so HasVariance can still detect them.
                if (visualUnitCs.RealUnitType() == UnitTypeCs.UT_REAL )
                {
                    switch (visualUnitCs.Format())
                    {
                        case UnitFormatCs.UNF_ENGINEERING:
                            visualUnitCs.SI2ImperialEngineering(valueSI: newSIValue, precision: precision, strText: ref lastValidText);
                            break;
                        case UnitFormatCs.UNF_ARCHITECTURAL:
                            visualUnitCs.SI2ImperialArchitectural(valueSI: newSIValue, precision: precision, strText: ref lastValidText);
                            break;
                        case UnitFormatCs.UNF_FRACTIONALINCHES:
                            visualUnitCs.SI2FractionalInches(valueSI: newSIValue, precision: precision, strText: ref lastValidText);
                            break;

                        default:
                            lastValidText = visualUnitCs.SI2Decimal(valueSI: newSIValue, precision: precision);
                            break;
                    }                    
                }
                else
                {
                                                            
                    lastValidText = visualUnitCs.SI2Decimal(valueSI: newSIValue, precision: precision);
                                        
                }
            }
            // Stored even for variance markers, so Update regenerates the placeholder text.
            lastValidSIValue = newSIValue;
            // Update screen value.
            this.Text = lastValidText;
            #endregion
        }

        public string GenerateVarianceText(string scaleName, int precision)
        {
            switch (visualUnitCs.Format())
            {
                case UnitFormatCs.UNF_FRACTIONALINCHES:
                    return ((precision > 0) ? "* */" + Math.Pow(2, precision).ToString("f0") + "\"" : "*\"");

                case UnitFormatCs.UNF_ARCHITECTURAL:
                    return "*' " + ((precision > 0) ? "* */" + Math.Pow(2, precision).ToString("f0") + "\"" : "*\"");

                case UnitFormatCs.UNF_ENGINEERING:
                    return "*' *" + ((precision > 0) ? "." + new string('*', precision) : "") + "\"";

                case UnitFormatCs.UNF_DECIMAL:
                default:
                    return "*" + ((precision > 0) ? "." + new string('*', precision) : "") + ((scaleName == String.Empty) ? "" : " " + scaleName);
            }

        }

        /// <summary>
        /// Check if a value is variance, / is NaN
        /// </summary>
        public bool HasVariance()
        {
            // Simple integer units mark variance with int.MinValue; the other types use NaN.
            if (Type == VisualUnitTypeCs.VUT_SIMPLE) return (lastValidSIValue == int.MinValue);
            else return Double.IsNaN(lastValidSIValue);
        }

        /// <summary>
        /// Gets the SI Value of the control, checking for errors.
        /// </summary>
        /// <returns></returns>
        public double GetSIValue()
        {
            // If the text fails to parse, the last valid value is returned and Text is left as it
            // is.
            double dValue = 0;

            // Parse SI value, if failed return last valid value.
            if (!visualUnitCs.GetSIFromString(Text, ref dValue)) return lastValidSIValue;
            return dValue;
        }

        /// <summary>
        /// Display and validate the value, should not be used.
        /// </summary>
        /// <returns></returns>
        public double GetAndValidateSIValue()
        {
            // Parses the text in any accepted format, clamps it to [Min, Max], and writes it back
            // in the unit's configured format. If parsing fails, the previous valid text and value
            // are put back.
            string scaleName = "";
            visualUnitCs.GetScaleName(ref scaleName);
            visualUnitCs.GetPrecision(ref precision);
            UnitFormatCs uFormat = visualUnitCs.Format();
            scaleName = (scaleName.Length > 0) ? " " + scaleName : "";

            // Text value have not been modified.
            if (TextNotModified())
            {
                Text = lastValidText;
                lastValidTypedValue = lastValidSIValue;
                return lastValidSIValue;
            }

            #region Parsing text and setting new text / values
            // This precedes the integeral verification (it is not necessary to test for it).
            if (visualUnitCs.RealUnitType() == UnitTypeCs.UT_REAL)
            {
                valueVisualisation = 0;
                textImperial = "";
                UnitFormatCs uTextualFormatCs = UnitFormatCs.UNF_DECIMAL;
                // Input may come in any supported format; the text stored is always re-rendered in
                // uFormat. The switch has no default, so for any other format lastValidTypedText
                // keeps its earlier content.
                if (visualUnitCs.ParseWhichEverFormat(Text, precision, ref valueSI, ref valueVisualisation, ref textImperial, ref uTextualFormatCs))
                {
                    //lower limit
                    valueSI = Math.Max(Min, valueSI);
                    //upper limit
                    valueSI = Math.Min(Max, valueSI);

                    switch (uFormat)
                    {
                        case UnitFormatCs.UNF_ENGINEERING:
                            visualUnitCs.SI2ImperialEngineering(valueSI: valueSI, precision: precision, strText: ref lastValidTypedText);
                            break;
                        case UnitFormatCs.UNF_ARCHITECTURAL:
                            visualUnitCs.SI2ImperialArchitectural(valueSI: valueSI, precision: precision, strText: ref lastValidTypedText);
                            break;
                       case UnitFormatCs.UNF_FRACTIONALINCHES: 
                            visualUnitCs.SI2FractionalInches(valueSI: valueSI, precision: precision,strText: ref lastValidTypedText);
                            break;
                        case UnitFormatCs.UNF_DECIMAL:
                            visualUnitCs.SI2Decimal(valueSI: valueSI, precision: precision, strText: ref lastValidTypedText);
                            break;
                    }

                    lastValidSIValue = valueSI;
                    lastValidText = lastValidTypedText;
                }//endof parse which evee
            }
            //fallback to decimal or another unit this is integral
            else if(visualUnitCs.ParseDecimal(Text, ref valueSI, ref valueVisualisation))
            {                
                //lower limit
                valueSI = Math.Max(Min, valueSI);
                //upper limit
                valueSI = Math.Min(Max, valueSI);

                // The integral path formats through GetStringFromSI, not through the format
                // switch.
                lastValidTypedText = visualUnitCs.GetStringFromSI(valueSI);
                lastValidSIValue = valueSI;
                lastValidText = lastValidTypedText;
            }

            // Always rewritten, so text that could not be parsed reverts to the last valid text.
            Text = lastValidText;
            //Action of settings must be done by the caller, so.
            lastValidTypedValue = lastValidSIValue;
            #endregion
            return lastValidSIValue;
        }

        /// <summary>
        /// Check if a value has changed, based on text, if not, on SI value.
        /// </summary>
        /// <returns></returns>
        public bool HasChanged()
        {
            // Text equal to the last valid text, ignoring spaces, is never a change. Text that
            // cannot be parsed counts as changed, so LostFocus sends it through validation, which
            // restores the last valid text.
            if (TextNotModified())
                return false;

            double dSIValue = 0;

            // Compare SI values.
            if (!visualUnitCs.GetSIFromString(Text, ref dSIValue)) return true;
            // Exact comparison: any difference in the parsed SI value counts as a change.
            return !lastValidSIValue.Equals(dSIValue);
        }

        /// <summary>
        /// Check if the string has been modified.
        /// </summary>
        /// <returns>True if the text is identical, false otherwise.</returns>
        private bool TextNotModified()
        {
            if (null == visualUnitCs) return false;
            bool isImperialFormat = (visualUnitCs.Format() == UnitFormatCs.UNF_ARCHITECTURAL ||
                visualUnitCs.Format() == UnitFormatCs.UNF_FRACTIONALINCHES);
            
            bool isImperialRealValue = (visualUnitCs.RealUnitType() == UnitTypeCs.UT_REAL) && isImperialFormat;

            bool isTextNotModified;
            // For imperial fractions, each text is split at the space before the whole number that
            // precedes the last '/'. For example "3' - 3 7/32\"" splits into "3' - 3" and
            // "7/32\"". Both halves are then compared without spaces.
            if (isImperialRealValue && Text.Contains("/") && lastValidText.Contains("/"))
            {
                // get fraction from Text.
                // use regex could be better for future. 
                // getting the Position of last space before '/' character.
                // "3' - 3 7/32""
                // get "3' - 3"
                string currentTextNumerator1First = "";
                string currentTextNumerator1Second = "";
                string lastValidTextNumerator2First = "";
                string lastValidTextNumerator2second = "";

                var indexPos = 0;
                bool isChanged = false;
                // Getting length of fraction first parts.
                indexPos = Text.LastIndexOf("/") - 1;
                // Scans left from the character before '/', passes over spaces next to it, and
                // stops at the first space that follows a non-space.
                for (; indexPos >= 0; --indexPos)
                {
                   if (Text[indexPos] != ' ')
                        isChanged = true;

                    if ((Text[indexPos] == ' ') && isChanged == true)
                    {
                        break;
                    }
                }
                // copy the numerator1
                if (indexPos == -1)
                    currentTextNumerator1First = "";
                else
                    currentTextNumerator1First = Text.Substring(0, indexPos);

                // copy the denominator.
                currentTextNumerator1Second = Text.Substring(indexPos + 1);

                // reset the isChanged after second Numerator is processed .
                indexPos = 0;
                isChanged = false;

                // Getting length of last valid fracrion first parts
                indexPos = lastValidText.LastIndexOf("/") - 1;
                for (; indexPos >= 0; --indexPos)
                {
                    if (lastValidText[indexPos] != ' ')
                        isChanged = true;

                    if ((lastValidText[indexPos] == ' ') && isChanged == true)
                    {
                        break;
                    }
                }
                // copy the numerator2.
                if (indexPos == 0)
                    lastValidTextNumerator2First = "";
                else if(indexPos > 0)
                    lastValidTextNumerator2First = lastValidText.Substring(0, indexPos);                
                else
                    lastValidTextNumerator2First = "";

                // copy the last valid second numerator.
                if (indexPos >= 0)
                    lastValidTextNumerator2second = lastValidText.Substring(indexPos + 1);
                else
                    lastValidTextNumerator2second = lastValidText;

                // Compare the entire content - first first numerator, first second numerator, last valid first numerator, last valid second numerator.
                isTextNotModified = string.Equals(currentTextNumerator1First.Replace(" ", ""),lastValidTextNumerator2First.Replace(" ", "")) && string.Equals(currentTextNumerator1Second.Replace(" ", ""), lastValidTextNumerator2second.Replace(" ", ""));
            }
            else
            {
                // Compare Striped string.
                isTextNotModified = string.Equals(Text.Replace(" ", ""), lastValidText.Replace(" ", ""));
            }
           
            return isTextNotModified;
        }

        /// <summary>
        /// Sets the value in format with the exception of VARIANCE case.
        /// </summary>
        public virtual void Update()
        {
            // Reformats the stored value, for example after the unit settings change. Variance
            // markers turn back into placeholder text.
            SetSIValue(lastValidSIValue);
        }

        /// <summary>
        /// Method used to update int value.
        /// </summary>
        /// <returns>The valie of int.</returns>
        public int GetInt()
        {
            // The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
            return (int)GetAndValidateSIValue();
        }

        /// <summary>
        /// Method to update int value on user's end.
        /// </summary>
        /// <param name="newValue"></param>
        public void SetInt(int newValue)
        {
            // Setting Type runs InitVisualUnit, so the simple unit is loaded before the value is
            // formatted.
            if(Type != VisualUnitTypeCs.VUT_SIMPLE)
                Type = VisualUnitTypeCs.VUT_SIMPLE;

            SetSIValue(newValue);
        }

        /// <summary>
        /// Initialize the welvidex visual unit.
        /// </summary>
        /// 
        private void InitVisualUnit()
        {
            visualUnitCs = UnitManagerCs.GetGuiUnitManager().GetVisualUnit(this.Type);

            Refresh();
        }

        /// <summary>
        /// Refreshes the displayed content, optionally updating the bound SI value.
        /// </summary>
        private void Refresh(bool bAlsoUpdateSource = false)
        {
            // Called with true when Min or Max changes. SetSIValue may clamp the value, and only a
            // real move is pushed to SIValue; AlmostEquals keeps rounding noise from writing back.
            double dOldSIValue = lastValidSIValue;
            SetSIValue(lastValidSIValue);
            if (bAlsoUpdateSource && !DoubleExtensions.AlmostEquals(lastValidSIValue, dOldSIValue))
                this.SetValue(UnitControl.SIValueProperty, lastValidSIValue);            
        }

        /// <summary>
        /// Gets the visual unit type if the editor was created successfully, else the default type
        /// </summary>
        /// <returns></returns>
        public VisualUnitTypeCs GetVisualUnitType()
        {
            if (null == visualUnitCs) return default(VisualUnitTypeCs);
            return visualUnitCs.GetVisualUnitType();
        }

        private void PreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // In case this editor isn't already the focused text, set it as such
            if (!IsKeyboardFocusWithin)
            {
                // The click is marked handled so it does not place the caret, which keeps the
                // SelectAll from GotFocus.
                e.Handled = true;
                Focus();
            }
        }

        private void GotFocusEventHandler(object sender, RoutedEventArgs e)
        {
            SelectAll();
        }

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// The defaults, double.MinValue and double.MaxValue, leave the value effectively
        /// unbounded.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(double), typeof(UnitControl), new FrameworkPropertyMetadata(double.MinValue, new PropertyChangedCallback(OnMinChanged)));
        private static void OnMinChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject != null && dependencyObject is UnitControl)
                (dependencyObject as UnitControl).Refresh(true);
        }

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(double), typeof(UnitControl), new FrameworkPropertyMetadata(double.MaxValue, OnMaxChanged));
        private static void OnMaxChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (dependencyObject != null && dependencyObject is UnitControl)
                (dependencyObject as UnitControl).Refresh(true);
        }
    }
}
