/*
 * Holds one observable setting value with a fixed range, control type and image, for Avalonia
 * bindings. SetValue clamps the input to the range and scales values not coming from Vinda by
 * SpecialCoefficient. The Value and Name setters raise change events for themselves and for the
 * labels derived from them. BuzzerLabel and ToolTipText look up localized strings in application
 * resources and fall back to built-in text. NotifyValueChanged re-raises all three so bindings
 * re-read them.
 */
using Avalonia.Media.Imaging;
using R1_Setup.Repositories;
using System;
using System.ComponentModel;
using System.Net.Http;

namespace R1_Setup
{
    public class VindaVariable : INotifyPropertyChanged
    {
        private readonly int _id;
        /// <summary>
        /// Starts at -1 until the first assignment, so BuzzerLabel shows the "Change" text before
        /// any value arrives.
        /// </summary>
        private double _value = -1;
        private string _name;
        /// <summary>
        /// Set to 1 in the constructor, so a local SetValue only rounds until a coefficient is
        /// assigned.
        /// </summary>
        private double _specialCoefficient; //Padding
        private readonly double _minValue;
        private readonly double _maxValue;
        private Bitmap _bitmapImage;
        private readonly VariableType _controlType;
        private bool _valueChanged;
        private bool _valueChangeConfirmed;

        public double Value
        {
            get { return _value; }
            set
            {
                // Skips notification when the value is exactly equal, so repeated identical writes
                // do not refresh the UI.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(BuzzerLabel)); // Notify BuzzerLabel ändras när Value ändras
                }
            }
        }

        public double MinValue => _minValue;
        public double MaxValue => _maxValue;
        public string Name { 
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    // ToolTipText falls back to Name, so it must refresh too.
                    OnPropertyChanged(nameof(ToolTipText));
                }
            }
        }
        public int Id => _id;
        /// <summary>
        /// These setters raise no PropertyChanged, so UI bound to them does not update on its own.
        /// </summary>
        public bool ValueChanged { get => _valueChanged; set => _valueChanged = value; }
        public bool ValueChangeConfirmed { get => _valueChangeConfirmed; set => _valueChangeConfirmed = value; }
        /// <summary>
        /// Also non-notifying: changing BitmapImage or SpecialCoefficient does not refresh
        /// bindings.
        /// </summary>
        public Bitmap BitmapImage {  get => _bitmapImage; set => _bitmapImage = value; }
        public double SpecialCoefficient { get => _specialCoefficient; set => _specialCoefficient = value; }
        public VariableType ControlType => _controlType;

        public VindaVariable(int id, double minValue, double maxValue, VariableType type, Bitmap bitmapImage)
        {
            _id = id;
            _name = "";
            _minValue = minValue;
            _maxValue = maxValue;
            _bitmapImage = bitmapImage;
            _controlType = type;
            _specialCoefficient = 1;
            _valueChanged = false; //Ändrad av programmet
            _valueChangeConfirmed = false; //Bekräftad från Vinda
        }

        /// <summary>
        /// The range check uses the unscaled val. A value below or above the range is replaced by
        /// the bound itself, with no scaling or rounding. For example, with min 0 and max 10, val
        /// -3 stores 0.
        /// </summary>
        public void SetValue(double val, bool fromVinda)
        {
            if (val >= MinValue && val <= MaxValue)
            {
                if (fromVinda)
                {
                    Value = val; //Vinda celsius (ej padding)
                }
                else
                {
                    // Math.Round rounds halves to even by default: val 1.25 with coefficient 2
                    // gives 2.5, which stores 2.
                    Value = Math.Round(val * SpecialCoefficient); //Vinda sätter inte padding
                }
            }                
            else if (val < MinValue)
            {
                Value = MinValue;
            }
            else
            {
                Value = MaxValue;
            }
        }

        public double GetValue() {  return _value; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string BuzzerLabel
        {
            get
            {
                // Rounds to the nearest integer first: 2.6 gives 3 ("All"), and -1 or 7 gives the
                // "Change" key.
                int v = (int)Math.Round(_value);
                var resourceKey = v switch
                {
                    0 => "My.Strings.Buzzer.Off",
                    1 => "My.Strings.Buzzer.Keys",
                    2 => "My.Strings.Buzzer.Jig",
                    3 => "My.Strings.Buzzer.All",
                    _ => "My.Strings.Buzzer.Change"
                };

                // The top-level dictionary is checked first, then each merged dictionary in order,
                // and the first hit wins. Any exception is swallowed and the fallback text is
                // used.
                try
                {
                    var app = Avalonia.Application.Current;
                    if (app?.Resources != null)
                    {
                        if (app.Resources.ContainsKey(resourceKey))
                            return app.Resources[resourceKey]?.ToString() ?? GetFallback(resourceKey);

                        foreach (var provider in app.Resources.MergedDictionaries)
                        {
                            if (provider != null && provider.TryGetResource(resourceKey, null, out var obj) && obj is string s1)
                                return s1;
                            // Catches non-string resources and converts them with ToString.
                            if (provider != null && provider.TryGetResource(resourceKey, null, out var obj2))
                                return obj2?.ToString() ?? GetFallback(resourceKey);
                        }
                    }
                }
                catch { }
                // Reached when there is no application, the key is not found anywhere, or a lookup
                // threw.
                return GetFallback(resourceKey);
            }
        }

        /// <summary>
        /// Built-in English text, one per key. Any unknown key gives "Change".
        /// </summary>
        private static string GetFallback(string resourceKey) => resourceKey switch
        {
            "My.Strings.Buzzer.Off" => "Off",
            "My.Strings.Buzzer.Keys" => "Keys",
            "My.Strings.Buzzer.Jig" => "Jig",
            "My.Strings.Buzzer.All" => "All",
            _ => "Change"
        };

        public string ToolTipText
        {
            get
            {
                // A null or empty key skips the resource lookup and goes straight to the name
                // fallback.
                string key = VariableIDRepo.GetTooltipKey(_id);
                try
                {
                    var app = Avalonia.Application.Current;
                    if (!string.IsNullOrEmpty(key) && app?.Resources != null)
                    {
                        if (app.Resources.ContainsKey(key))
                            return app.Resources[key]?.ToString();
                        foreach (var provider in app.Resources.MergedDictionaries)
                        {
                            if (provider != null && provider.TryGetResource(key, null, out var obj) && obj is string s1)
                                return s1;
                            if (provider != null && provider.TryGetResource(key, null, out var obj2))
                                return obj2?.ToString();
                        }
                    }
                }
                catch { }
                // For example, with an empty name and id 42, this returns "ID 42".
                return !string.IsNullOrEmpty(_name) ? _name : $"ID {_id}";
            }
        }

        /// <summary>
        /// CallerMemberName fills the name only when no argument is passed. Every call in this
        /// class passes nameof explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Update the UI (for example CheckBoxes) based on the variable values.
        /// </summary>
        public void NotifyValueChanged()
        {
            // Raises the events even when nothing changed, forcing bound controls and
            // resource-based labels to be re-read.
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(BuzzerLabel));
            OnPropertyChanged(nameof(ToolTipText)); // uppdatera tooltip intern språk
        }
    }

}
