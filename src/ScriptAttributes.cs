/*
 * Defines the attributes that mark classes, constructors, properties, fields and methods as
 * visible to scripts, and carry the metadata that describes them. ScriptObjectMemberBaseAttribute
 * holds a display name, a description and a hide flag. ScriptObjectParameterBaseAttribute holds
 * the constraints for one value: an input mask, a numeric range, a list of allowed strings, or
 * parallel lists of allowed numbers and their names. The last of these also supplies helpers that
 * turn values into "Name (value)" display texts and back. The property and method attributes add
 * scriptBuilder template texts made of {MACRO|arg|...} groups, and their static Validate methods
 * use reflection over a type's public instance members to check those templates, throwing
 * FormatException on the first bad one.
 */
using System;
using System.Reflection;
using System.Collections;
using ZenvoLia.Internal;



namespace ZenvoLia
{
    #region Attributes

    /// <summary>
    /// Base for attributes that name and describe a whole member (class, constructor or method), as
    /// opposed to a single value.
    /// </summary>
    [Serializable]
    public abstract class ScriptObjectMemberBaseAttribute : Attribute
    {
        /// <summary>
        /// The display name passed in as classDisplayName; the constructor and method attributes
        /// pass a plain display name through the same slot.
        /// </summary>
        private String _displayName;
        private String _description;
        /// <summary>
        /// Hide flag; the two-argument constructor sets it to false.
        /// </summary>
        private bool   _hide;

        /// <summary>
        /// Chains to the three-argument constructor with hide set to false.
        /// </summary>
        public ScriptObjectMemberBaseAttribute(string classDisplayName, string description)
            : this(classDisplayName, description, false)
        {

        }

        public ScriptObjectMemberBaseAttribute(string classDisplayName, string description, bool hide)
        {
            _displayName = classDisplayName;
            _description = description;
            _hide        = hide;
        }

        public string DisplayName { get { return _displayName; } }
        public string Description { get { return _description; }  }
        public bool   Hide        { get { return _hide;        } }
    }
 
    /// <summary>
    /// Base for attributes that describe one value, such as a constructor argument or a property.
    /// Each constructor fills in exactly one kind of constraint (none, mask, numeric range, string
    /// list or number list) and leaves the others null or 0, so the Has* properties below can tell
    /// which kind applies.
    /// </summary>
    [Serializable]
    public abstract class ScriptObjectParameterBaseAttribute : Attribute
    {
        private String _description;
        /// <summary>
        /// Input mask text; null means no mask, which HasMask relies on.
        /// </summary>
        private String _mask;
        /// <summary>
        /// The minimum and maximum both default to 0. Equal bounds mean no range is set (see
        /// HasNumericRange).
        /// </summary>
        private double _minimumNumericValue;
        private double _maximumNumericValue;
        private String[] _stringList;
        /// <summary>
        /// Allowed numeric values, paired index by index with _numberListNames. The number-list
        /// constructor enforces that the two arrays have equal length.
        /// </summary>
        private double[] _numberListValues;
        private String[] _numberListNames;
        /// <summary>
        /// Ordering hint given by the caller; the constructors without a displayOrder argument pass
        /// 0.
        /// </summary>
        private int _displayOrder;

        /// <summary>
        /// Plain description with no constraint; chains with display order 0.
        /// </summary>
        public ScriptObjectParameterBaseAttribute(string description)
            : this(description, 0)
        {
        }

        public ScriptObjectParameterBaseAttribute(string description, int displayOrder)
        {
            _description          = description;
            _mask                 = null;
            _minimumNumericValue  = 0;
            _maximumNumericValue  = 0;
            _stringList           = null;
            _numberListValues     = null;
            _numberListNames      = null;
            _displayOrder         = displayOrder;
        }

        /// <summary>
        /// Mask-only constraint; chains with display order 0.
        /// </summary>
        public ScriptObjectParameterBaseAttribute(string description, string mask)
            : this(description, mask, 0)
        {
        }


        public ScriptObjectParameterBaseAttribute(string description, string mask, int displayOrder)
        {
            _description = description;
            _mask = mask;
            _minimumNumericValue = 0;
            _maximumNumericValue = 0;
            _stringList = null;
            _numberListValues = null;
            _numberListNames = null;
            _displayOrder = displayOrder;
        }

        /// <summary>
        /// Numeric range constraint; chains with display order 0. Passing equal bounds leaves
        /// HasNumericRange false.
        /// </summary>
        public ScriptObjectParameterBaseAttribute(string description, double minimumNumericValue, double maximumNumericValue)
            : this(description, minimumNumericValue, maximumNumericValue, 0)
        {

        }

        public ScriptObjectParameterBaseAttribute(string description, double minimumNumericValue, double maximumNumericValue, int displayOrder)
        {
            _description = description;
            _mask = null;
            _minimumNumericValue = minimumNumericValue;
            _maximumNumericValue = maximumNumericValue;
            _stringList = null;
            _numberListValues = null;
            _numberListNames = null;
            _displayOrder = displayOrder;
        }

        /// <summary>
        /// Allowed-string list constraint; chains with display order 0.
        /// </summary>
        public ScriptObjectParameterBaseAttribute(string description, string[] valueList)
            : this(description, valueList, 0)
        {
        }

        public ScriptObjectParameterBaseAttribute(string description, string[] valueList, int displayOrder)
        {
            _description         = description;
            _mask                = null;
            _minimumNumericValue = 0;
            _maximumNumericValue = 0;
            _maximumNumericValue = 0;
            _stringList          = valueList;
            _numberListValues    = null;
            _numberListNames     = null;
            _displayOrder        = displayOrder;
        }

        /// <summary>
        /// Number list with display names; chains with display order 0.
        /// </summary>
        public ScriptObjectParameterBaseAttribute(string description, double[] numberListValues, string[] numberListNames)
            : this(description, numberListValues, numberListNames, 0)
        {

        }

        public ScriptObjectParameterBaseAttribute(string description, double[] numberListValues, string[] numberListNames, int displayOrder)
        {
            // The two arrays are read in parallel by every lookup below, so a length mismatch is
            // rejected here rather than surfacing later as an index error.
            if (numberListValues.Length != numberListNames.Length)
            {
                throw new ArgumentException("The numberListValues and numberListNames lengths must be equal.");
            }
            _description         = description;
            _mask                = null;
            _minimumNumericValue = 0;
            _maximumNumericValue = 0;
            _stringList          = null;
            _numberListValues    = numberListValues; 
            _numberListNames     = numberListNames;
            _displayOrder        = displayOrder;
        }

        public string Description { get { return _description; } }
        public int DisplayOrder { get { return _displayOrder; } }
        /// <summary>
        /// Returns the stored array itself, not a copy, so callers that change it change the
        /// attribute's list.
        /// </summary>
        public String[] GetStringList() { return _stringList;  }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored list through the result.
        /// </summary>
        public double[] GetNumericValues()
        {
            return (double[])_numberListValues.Clone();
        }

        public String[] GetNumericValueDisplayNames()
        {
            return (string[])_numberListNames.Clone();
        }

        /// <summary>
        /// Builds one "Name (value)" string per list entry. For names {"Low","High"} and values
        /// {1,2}, the result is {"Low (1)", "High (2)"}. The number is formatted by default string
        /// concatenation.
        /// </summary>
        public String[] GetNumericValueDisplayTexts()
        {
            String[] texts = new String[_numberListValues.Length];
            for (int i = 0; i < _numberListValues.Length; ++i)
            {
                texts[i] = _numberListNames[i] + " (" + _numberListValues[i] +  ")";
            }
            return texts;
        }

        /// <summary>
        /// Exact double equality through Array.IndexOf; returns -1 when the value is not in the
        /// list.
        /// </summary>
        public int GetNumericValueIndex(double value)
        {
            return Array.IndexOf(_numberListValues, value);
        }

        /// <summary>
        /// Reverses GetNumericValueDisplayTexts by comparing whole strings exactly. "High (2)"
        /// gives 1 in the example above, and any other text, including a different number format,
        /// gives defaultIfNoMatch.
        /// </summary>
        public int GetNumericValueIndexByDisplayText(String displayText, int defaultIfNoMatch)
        {
            String[] indexTexts = GetNumericValueDisplayTexts();
            for(int i = 0; i < indexTexts.Length; ++i)
            {
                if (indexTexts[i] == displayText) { return i; }
            }
            return defaultIfNoMatch;
        }

        /// <summary>
        /// Builds the display text for a value. Uses the listed name when the value is found,
        /// otherwise an "Invalid Value (x)" text, so the caller always receives a string.
        /// </summary>
        public String GetNumericValueDisplayText(double value)
        {
            int index = GetNumericValueIndex(value);
            if (index > -1)
            {
                return _numberListNames[index] + " (" + value + ")";
            }
            return "Invalid Value (" + value + ")";
        }

        /// <summary>
        /// Converts a stored string value into what a user should see. This only matters when a
        /// number list exists; otherwise the input is returned unchanged.
        /// </summary>
        public String GetDisplayText(String strValue)
        {
            if (HasNumberList)
            {
                double value;
                // double.TryParse uses the current culture. With the list above, "2" becomes "High
                // (2)", "5" becomes "Invalid Value (5)", and "abc" becomes "Invalid Value (abc)".
                if (double.TryParse(strValue, out value))
                {
                    return GetNumericValueDisplayText(value);
                }
                else
                {
                    return "Invalid Value (" + strValue + ")";
                }
            }
            return strValue;
        }

        public string Mask { get { return _mask; } }
        public double MinimumNumericValue { get { return _minimumNumericValue; } }
        public double MaximumNumericValue { get { return _maximumNumericValue; } }

        public bool HasMask { get { return _mask != null; } }
        /// <summary>
        /// True only when the bounds differ, so the default 0..0 and any range such as 3..3 count
        /// as no range.
        /// </summary>
        public bool HasNumericRange { get { return _minimumNumericValue != _maximumNumericValue; } }
        /// <summary>
        /// Only checks for null, so an empty string list still counts as present. HasNumberList
        /// below also requires at least one entry.
        /// </summary>
        public bool HasStringList { get { return _stringList != null; } }
        public bool HasNumberList { get { return _numberListValues != null && _numberListValues.Length > 0; } }

    }

    /// <summary>
    /// Adds a parameter name and an optional property name to the value constraints. That property
    /// is read from a script object to get display texts for array elements.
    /// </summary>
    [Serializable]
    public abstract class ScriptObjectNamedParameterBaseAttribute : ScriptObjectParameterBaseAttribute
    {
        private String _parameterName;
        /// <summary>
        /// Protected so that ScriptObjectPropertyAttribute can set it directly from constructors
        /// that do not pass it through this class.
        /// </summary>
        protected String _displayTextArrayPropertyName;

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description)
            : this(parameterName, description, 0)
        {
        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, int displayOrder)
            : base(description, displayOrder )
        {
            _parameterName = parameterName;
        }


        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, string mask)
            : this(parameterName, description, mask, 0)
        {
        }
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, string mask, int displayOrder)
            : base(description, mask, displayOrder)
        {
            _parameterName = parameterName;
        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double minimumNumericValue, double maximumNumericValue)
            : this(parameterName, description, minimumNumericValue, maximumNumericValue, 0)
        {

        }
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double minimumNumericValue, double maximumNumericValue, int displayOrder)
            : base(description, minimumNumericValue, maximumNumericValue, displayOrder)
        {
            _parameterName = parameterName;
        }

        /// <summary>
        /// Range constraint plus the name of the property that supplies display texts; chains with
        /// display order 0.
        /// </summary>
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double minimumNumericValue, double maximumNumericValue, string displayTextArrayPropertyName)
            : this( parameterName, description, minimumNumericValue,  maximumNumericValue,  displayTextArrayPropertyName, 0)
        {
        }
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double minimumNumericValue, double maximumNumericValue, string displayTextArrayPropertyName, int displayOrder)
            : base(description, minimumNumericValue, maximumNumericValue, displayOrder)
        {
            _parameterName = parameterName;
            _displayTextArrayPropertyName = displayTextArrayPropertyName;
        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, string[] valueList)
            : this(parameterName, description, valueList, 0)
        {
        }
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, string[] valueList, int displayOrder)
            : base(description, valueList, displayOrder)
        {
            _parameterName = parameterName;
        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double[] numberListValues, string[] numberListNames)
            : this(parameterName, description, numberListValues, numberListNames, 0)
        {

        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double[] numberListValues, string[] numberListNames, int displayOrder)
            : base(description, numberListValues, numberListNames, displayOrder)
        {
            _parameterName = parameterName;
        }

        /// <summary>
        /// Number list constraint plus the name of the property that supplies display texts; chains
        /// with display order 0.
        /// </summary>
        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double[] numberListValues, string[] numberListNames, string displayTextArrayPropertyName)
            : this(parameterName, description, numberListValues, numberListNames, displayTextArrayPropertyName, 0)
        {
        }

        public ScriptObjectNamedParameterBaseAttribute(string parameterName, string description, double[] numberListValues, string[] numberListNames, string displayTextArrayPropertyName, int displayOrder)
            : base(description, numberListValues, numberListNames, displayOrder)
        {
            _parameterName = parameterName;
            _displayTextArrayPropertyName = displayTextArrayPropertyName;
        } 

        public String ParameterName { get { return _parameterName; } }

        /// <summary>
        /// Lower-cases only the first character using the current culture, so "Speed" becomes
        /// "speed". Names of length 0 or 1 are returned unchanged, so "X" stays "X".
        /// </summary>
        public String ParameterNameLowerCaseFirstCharacter
        {
            get
            {
                if (_parameterName.Length <= 1)
                {
                    return _parameterName;
                }
                else
                {
                    return _parameterName[0].ToString().ToLower() + _parameterName.Substring(1);
                }
            }
        }
        public String DisplayTextArrayPropertyName { get { return _displayTextArrayPropertyName; } }
        /// <summary>
        /// True whenever a name was supplied, even an empty one; only null counts as absent.
        /// </summary>
        public bool   HasDisplayTextArrayPropertyName { get { return _displayTextArrayPropertyName != null; } }


        /// <summary>
        /// Reads the property named by DisplayTextArrayPropertyName from obj and turns its array
        /// elements into strings. Returns null if the property get does not report Success or the
        /// value is not an IScriptArray.
        /// </summary>
        public String[] GetDisplayTextArray(IScriptObject obj)
        {
            IScriptObject arrayValue;


            ScriptObjectInvokeResult result = obj.GetProperty(_displayTextArrayPropertyName, out arrayValue);
            if (result == ScriptObjectInvokeResult.Success)
            {
                IScriptArray array = arrayValue as IScriptArray;
                if (array != null)
                {
                    // An array with zero bounds length gives an empty result rather than null, so
                    // callers can tell "no texts" from "lookup failed".
                    if (array.PrimitiveBoundsLength == 0) { return new string[0]; }
                    // The result is indexed by the script array's own indices and sized to highest
                    // index + 1. For bounds 1..3 the result has length 4, and slot 0 stays null
                    // because the loop starts at the lowest index.
                    String[] sa = new String[array.PrimitiveHighestIndex + 1];
                    for (int i = array.PrimitiveLowestIndex; i <= array.PrimitiveHighestIndex; ++i)
                    {
                        IScriptObject element = array[i];
                        if (element != null)
                        {
                            // Each element is converted through its primitive value's ToString;
                            // null elements become empty strings instead.
                            sa[i] = element.ToPrimitiveObject().ToString();
                        }
                        else
                        {
                            sa[i] = "";
                        }
                    }

                    return sa;
                }
            }
            return null;
        }
    }



    /// <summary>
    /// Marks a class as a script object type, with a display name, a description and an optional
    /// hide flag.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public class ScriptObjectClassAttribute : ScriptObjectMemberBaseAttribute
    {
        public ScriptObjectClassAttribute(string classDisplayName, string description)
            : base(classDisplayName, description, false)
        {
          
        }
        public ScriptObjectClassAttribute(string classDisplayName, string description, bool hide)
            : base(classDisplayName, description, hide)
        {

        }
    }

   

    /// <summary>
    /// Marks a constructor that scripts may use. The parameterless form gives an empty display name
    /// and description.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Constructor)]
    public class ScriptObjectConstructorAttribute : ScriptObjectMemberBaseAttribute
    {
        public ScriptObjectConstructorAttribute() : base("", "")
        {

        }

        public ScriptObjectConstructorAttribute(string displayName) : base(displayName, "")
        {
       
        }

        public ScriptObjectConstructorAttribute(string displayName, string description) : base(displayName, description)
        {
        }
    }



    /// <summary>
    /// AllowMultiple lets one of these be stacked on a constructor for each of its parameters. Each
    /// one describes a single argument's name and constraints.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Constructor,  AllowMultiple=true)]
    public class ScriptObjectConstructorParameterAttribute : ScriptObjectNamedParameterBaseAttribute
    {
        public ScriptObjectConstructorParameterAttribute(string parameterName, string description)
            : base(parameterName, description)
        {
        }

        public ScriptObjectConstructorParameterAttribute(string parameterName, string description, string mask)
            : base(parameterName, description, mask)
        {
        }

        public ScriptObjectConstructorParameterAttribute(string parameterName, string description, double minimumNumericValue, double maximumNumericValue)
            : base(parameterName, description, minimumNumericValue, maximumNumericValue)
        {

        }

        public ScriptObjectConstructorParameterAttribute(string parameterName, string description, string[] valueList)
            : base(parameterName, description, valueList)
        {
        }

        public ScriptObjectConstructorParameterAttribute(string parameterName, string description, double[] numberListValues, string[] numberListNames)
            : base(parameterName, description, numberListValues, numberListNames)
        {

        }
    }


    /// <summary>
    /// Describes a property or field exposed to scripts. It adds get/set scriptBuilder templates
    /// and, for array-valued members, the element type and index bounds.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ScriptObjectPropertyAttribute : ScriptObjectNamedParameterBaseAttribute
    {
        /// <summary>
        /// Template texts containing {NAME}, {INDEX|i} and {VALUE|...} macros; checked by
        /// ValidateScriptBuilderText. Null means no template.
        /// </summary>
        private String _scriptBuilderGetText;
        private String _scriptBuilderSetText;

        /// <summary>
        /// Element type of an array-valued property; non-null only when one of the array-aware
        /// constructors is used, which is what HasArrayInformation tests.
        /// </summary>
        private Type   _arrayElementType;
        private int    _arrayMinIndex;
        private int    _arrayMaxIndex;

        /// <summary>
        /// Parameterless form: empty name and description, no constraints, no templates.
        /// </summary>
        public ScriptObjectPropertyAttribute()
            : base("", "")
        {

        }

       
        public ScriptObjectPropertyAttribute(string propertyName, string description)
            : base(propertyName, description)
        {

        }

        public ScriptObjectPropertyAttribute(string propertyName, string description,  string scriptBuilderGetText, string scriptBuilderSetText)
            : base(propertyName, description)
        {
            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
        }

        /// <summary>
        /// Array-aware form with no value constraint. The display-text property name is assigned to
        /// the protected field directly, because the base constructor chosen here does not take it.
        /// </summary>
        public ScriptObjectPropertyAttribute(string propertyName, string description, string scriptBuilderGetText, string scriptBuilderSetText, System.Type arrayElementType, int arrayMinIndex, int arrayMaxIndex, String displayTextArrayPropertyName)
            : base(propertyName, description)
        {
            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
            _arrayElementType     = arrayElementType;
            _arrayMinIndex        = arrayMinIndex;
            _arrayMaxIndex        = arrayMaxIndex;
            _displayTextArrayPropertyName = displayTextArrayPropertyName;
            
        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, string mask)
            : base(propertyName, description, mask)
        {

        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, string mask, String scriptBuilderGetText, string scriptBuilderSetText)
            : base(propertyName, description, mask)
        {

            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, double minimumNumericValue, double maximumNumericValue)
            : base(propertyName, description, minimumNumericValue, maximumNumericValue)
        {

        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, double minimumNumericValue, double maximumNumericValue,  string scriptBuilderGetText, string scriptBuilderSetText)
            : base(propertyName, description, minimumNumericValue, maximumNumericValue)
        {

            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
        }

        /// <summary>
        /// Array-aware form with a numeric range; here the display-text property name is passed
        /// through the base constructor.
        /// </summary>
        public ScriptObjectPropertyAttribute(string propertyName, string description, double minimumNumericValue, double maximumNumericValue, string scriptBuilderGetText, string scriptBuilderSetText, System.Type arrayElementType, int arrayMinIndex, int arrayMaxIndex, String displayTextArrayPropertyName)
            : base(propertyName, description, minimumNumericValue, maximumNumericValue, displayTextArrayPropertyName)
        {

            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
            _arrayElementType = arrayElementType;
            _arrayMinIndex = arrayMinIndex;
            _arrayMaxIndex = arrayMaxIndex;
        }


        public ScriptObjectPropertyAttribute(string propertyName, string description, string[] valueList)
            : base(propertyName, description, valueList)
        {

        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, string[] valueList, String scriptBuilderGetText, string scriptBuilderSetText)
            : base(propertyName, description, valueList)
        {

            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, double[] numberListValues, string[] numberListNames)
            : base(propertyName, description, numberListValues, numberListNames)
        {

        }

        public ScriptObjectPropertyAttribute(string propertyName, string description, double[] numberListValues, string[] numberListNames, string scriptBuilderGetText, string scriptBuilderSetText)
            : base(propertyName, description, numberListValues, numberListNames)
        {
            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
        }

        /// <summary>
        /// Array-aware form with a number list; the display-text property name is passed through
        /// the base constructor.
        /// </summary>
        public ScriptObjectPropertyAttribute(string propertyName, string description, double[] numberListValues, string[] numberListNames, string scriptBuilderGetText, string scriptBuilderSetText, System.Type arrayElementType, int arrayMinIndex, int arrayMaxIndex, String displayTextArrayPropertyName)
            : base(propertyName, description, numberListValues, numberListNames, displayTextArrayPropertyName)
        {
            _scriptBuilderGetText = scriptBuilderGetText;
            _scriptBuilderSetText = scriptBuilderSetText;
            _arrayElementType = arrayElementType;
            _arrayMinIndex = arrayMinIndex;
            _arrayMaxIndex = arrayMaxIndex;
        }

      

        public String ScriptBuilderGetText { get { return _scriptBuilderGetText; } }
        public String ScriptBuilderSetText { get { return _scriptBuilderSetText; } }

        /// <summary>
        /// Checks the templates on every public instance property of t that carries this attribute.
        /// Only the first attribute per property is used, and inherited attributes are not looked
        /// at. The first bad template ends the scan with FormatException.
        /// </summary>
        public static void ValidateScriptBuilderTexts(Type t)
        {
            PropertyInfo[] infos = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            ScriptObjectPropertyAttribute[] attribs;
            foreach (PropertyInfo pi in infos)
            {
                attribs = (ScriptObjectPropertyAttribute[])pi.GetCustomAttributes(typeof(ScriptObjectPropertyAttribute), false);
                if(attribs.Length > 0)
                {
                    attribs[0].ValidateScriptBuilderText(pi);
                }
            }

        }

        /// <summary>
        /// Scans the get text and then the set text, each on its own. A '{' starts a macro and the
        /// next single '}' ends it. Doubled braces "{{" and "}}" are literal and skipped. The macro
        /// body is split on '|' and checked against its macro type (matched case-insensitively),
        /// and the property's type is used for VALUE macros.
        /// </summary>
        public void ValidateScriptBuilderText(PropertyInfo pi)
        {
            String[] scriptBuilderTexts = new String[]{ _scriptBuilderGetText, _scriptBuilderSetText};
            
            foreach(String scriptBuilderText in scriptBuilderTexts)
            {
                // A null template is simply not checked; only the non-null one of the pair is
                // scanned.
                if (scriptBuilderText != null)
                {
                    // -1 means no macro is open. The index is reset for each text, so a brace left
                    // open in the get text is reported before the set text is scanned.
                    int currentOpenBracketIx = -1;

                    // check matching curly brackets
                    for (int i = 0; i < scriptBuilderText.Length; ++i)
                    {
                        // The look-ahead for a doubled brace comes first, so "{{" never opens a
                        // macro, and a lone '{' while another is open is the nested case below.
                        if (scriptBuilderText[i] == '{')
                        {
                            if (i < scriptBuilderText.Length - 1 && scriptBuilderText[i + 1] == '{')
                            {
                                // We are dealing with an escaped curly bracket, so move on to the next character
                                ++i;
                            }
                            else
                            {
                                // Multiple open brackets are an error
                                if (currentOpenBracketIx != -1)
                                {
                                    throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, nested '{'.");
                                }

                                // Save the current open bracket location
                                currentOpenBracketIx = i;
                            }
                        }
                        else if (scriptBuilderText[i] == '}')
                        {
                            // A doubled "}}" is consumed as a literal even inside an open macro.
                            // So in "{NAME}}" the first '}' is skipped along with its pair, and
                            // the macro stays open until the end-of-text check.
                            if (i < scriptBuilderText.Length - 1 && scriptBuilderText[i + 1] == '}')
                            {
                                // We are dealing with an escaped curly bracket, so move on to the next character
                                ++i;
                                continue;
                            }

                            // A single '}' with nothing open is rejected, so "abc}" fails here.
                            if (currentOpenBracketIx == -1)
                            {
                                throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, missing '{'.");
                            }

                            //Found an open and close bracket pair, validate the text inside the brack
                            String scriptObjectParamExpression = scriptBuilderText.Substring(currentOpenBracketIx + 1, (i - currentOpenBracketIx) - 1);

                            // Macro text format must be  : "<name>|<param 1>|<param2>|...|<paramn>"
                            String[] paramSplit = scriptObjectParamExpression.Split('|');

                            // For "{INDEX|3}" the body is "INDEX|3", which splits into
                            // {"INDEX","3"}. NAME takes no arguments, so "{NAME|x}" (two parts)
                            // fails here.
                            if (paramSplit[0].ToUpper() == "NAME" && paramSplit.Length > 1)
                            {
                                throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, NAME macros must have 1 parameter. Ex: {NAME}.");
                            }

                            // INDEX needs exactly one argument; "{INDEX}" and "{INDEX|1|2}" both
                            // fail.
                            if (paramSplit[0].ToUpper() == "INDEX" && paramSplit.Length != 2)
                            {
                                throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, INDEX macros must have 2 parameters. Ex: {INDEX|<index>}.");
                            }

                            if (paramSplit[0].ToUpper() == "VALUE")
                            {
                                // Boolean values, either a ScriptBoolean property or a script
                                // array whose ArrayElementType is ScriptBoolean, need a default
                                // plus two texts. For example, "{VALUE|false|on|off}" splits into
                                // 4 parts and "false" parses as a bool.
                                if (pi.PropertyType == typeof(ScriptBoolean) || (ScriptObject.IsScriptArray(pi.PropertyType) && ArrayElementType == typeof(ScriptBoolean)))
                                {
                                    if (paramSplit.Length != 4)
                                    {
                                        throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, VALUE macros for ScriptBoolean types must have 4 parameters. Ex: {VALUE|false|on|off}.");
                                    }
                                    bool b;
                                    // Boolean.TryParse accepts "true" or "false" in any letter
                                    // case, with surrounding white space allowed.
                                    if (!Boolean.TryParse(paramSplit[1], out b))
                                    {
                                        throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, The 2nd VALUE macro parameter for ScriptBoolean types must be true or false. Ex: {VALUE|false|on|off}.");
                                    }
                                }
                                else if (ScriptObject.IsScriptArray(pi.PropertyType))
                                {
                                    // A four-part VALUE on a non-boolean array gets its own error
                                    // before the general two-part rule, since that shape is the
                                    // boolean form.
                                    if(paramSplit.Length == 4)
                                    {
                                        throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText has 4 parameters (which indicated that it is for boolean array elements but the attribute's arrayElementType parameter is not set to ScriptBoolean. Please fix the PARAM macro or set the arrayElementType parameter to ScriptBoolean.");
                                    }
                                    if (paramSplit.Length != 2)
                                    {
                                        throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, VALUE macro must have 2 parameters for ScriptArray properties with not element type specified. Ex: {VALUE|99}.");
                                    }
                                }
                                else if (paramSplit.Length != 2)
                                {
                                    // Any other property type needs exactly one VALUE argument, as
                                    // in "{VALUE|99}".
                                    throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, VALUE macro must have 2 parameters for non-boolean types. Ex: {VALUE|99}.");
                                }
                            }

                            // Runs after the type-specific checks and rejects any other macro
                            // type. An empty pair "{}" splits into {""} and fails here with type
                            // ''.
                            if (paramSplit[0].ToUpper() != "VALUE" && paramSplit[0].ToUpper() != "INDEX" && paramSplit[0].ToUpper() != "NAME" )
                            {
                                throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, macro has unknown macro type '" + paramSplit[0] + "'.");
                            }

                            // valid macro, reset to the location to initial invalid position.
                            currentOpenBracketIx = -1;
                        }
                    }

                    // Reached after the whole text is scanned; a macro still open, as in "{NAME",
                    // is reported here.
                    if (currentOpenBracketIx != -1)
                    {
                        throw new FormatException("The " + pi.Name + " ScriptObjectProperty attribute's scriptBuilderText parameter has an invalid format, missing '}'.");
                    }
                }
            }
        } 

        /// <summary>
        /// True only when an element type was supplied, which only the array-aware constructors do.
        /// </summary>
        public bool HasArrayInformation { get { return _arrayElementType != null; } }
        public Type ArrayElementType { get { return _arrayElementType; } }
        public int ArrayMinIndex { get { return _arrayMinIndex; } }
        public int ArrayMaxIndex { get { return _arrayMaxIndex; } }
       
    }

    /// <summary>
    /// Describes a method exposed to scripts, with an optional scriptBuilder template built from
    /// {NAME} and {PARAM|index|...} macros.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class ScriptObjectMethodAttribute : ScriptObjectMemberBaseAttribute
    {
        /// <summary>
        /// Template text; null means the method has no template and ValidateScriptBuilderText
        /// accepts it without checks.
        /// </summary>
        private String _scriptBuilderText;

        public ScriptObjectMethodAttribute() : base("", "")
        {

        }

        public ScriptObjectMethodAttribute(string displayName) : base(displayName, "")
        {
        }

        public ScriptObjectMethodAttribute(string displayName, string description) : base(displayName, description)
        {
        }

        public ScriptObjectMethodAttribute(string displayName, string description, string scriptBuilderText)
            : base(displayName, description)
        { 
            _scriptBuilderText = scriptBuilderText;
        }

        /// <summary>
        /// Checks the template on every public instance method of t that carries this attribute.
        /// Only the first attribute per method is used, and inherited attributes are not looked at.
        /// The first bad template ends the scan with FormatException.
        /// </summary>
        public static void ValidateScriptBuilderText(Type t)
        {
            MethodInfo[] infos = t.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            ScriptObjectMethodAttribute[] attribs;
            foreach (MethodInfo mi in infos)
            {
                attribs = (ScriptObjectMethodAttribute[])mi.GetCustomAttributes(typeof(ScriptObjectMethodAttribute), false);
                if (attribs.Length > 0)
                {
                    attribs[0].ValidateScriptBuilderText(mi);
                }
            }

        }

        /// <summary>
        /// Scans the template once with the same brace rules as the property version. Each PARAM
        /// macro must name a distinct, in-range parameter of mi, and by the end every parameter
        /// must have been named.
        /// </summary>
        public void ValidateScriptBuilderText(MethodInfo mi)
        {
            if (_scriptBuilderText == null)
            {
                return;
            }

            // Keys are parameter indexes already claimed by a PARAM macro; used both to reject
            // repeats and for the final coverage count.
            Hashtable paramsFound = new Hashtable();
            ParameterInfo[] minfos = mi.GetParameters();

            // check matching curly brackets
            int currentOpenBracketIx = -1;
            for (int i = 0; i < _scriptBuilderText.Length; ++i)
            {

                if (_scriptBuilderText[i] == '{')
                {
                    // Unlike a single brace, a doubled "{{" is skipped as literal text and never
                    // opens a macro.
                    if (i < _scriptBuilderText.Length - 1 && _scriptBuilderText[i + 1] == '{')
                    {
                        // We are dealing with an escaped curly bracket, so do not register an open curly bracket and move on to the next character
                        ++i;
                        continue;
                    }
                    else
                    {
                        // Multiple open brackets are an error
                        if (currentOpenBracketIx != -1)
                        {
                            throw new FormatException("The '" + mi.Name + "' ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, nested '{'.");
                        }

                        // Save the current open bracket location
                        currentOpenBracketIx = i;
                    }
                }
                else if (_scriptBuilderText[i] == '}')
                {
                    // A doubled "}}" is skipped even while a macro is open, so the macro stays
                    // open until a single '}'.
                    if (i < _scriptBuilderText.Length - 1 && _scriptBuilderText[i + 1] == '}')
                    {
                        // We are dealing with an escaped curly bracket, so do not register a closing curly bracket and move on to the next character
                        ++i;
                        continue;
                    }
                    else
                    {
                        if (currentOpenBracketIx == -1)
                        {
                            throw new FormatException("The '" + mi.Name + "' ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, missing '{'.");
                        }
                        //Found an open and close bracket pair, validate the text inside the brack
                        String scriptObjectParamExpression = _scriptBuilderText.Substring(currentOpenBracketIx + 1, (i - currentOpenBracketIx) - 1);

                        // Macro text format must be  : "<name>|<param 1>|<param2>|...|<paramn>"
                        String[] paramSplit = scriptObjectParamExpression.Split('|');

                        // NAME takes no arguments, exactly as in the property templates.
                        if (paramSplit[0].ToUpper() == "NAME" && paramSplit.Length > 1)
                        {
                            throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, NAME macros must have 1 parameter. Ex: {NAME}.");
                        }


                        // PARAM form is PARAM, then the parameter index, then replacement values;
                        // the checks below run in that order.
                        if (paramSplit[0].ToUpper() == "PARAM")
                        {
                            int paramIx;

                            // Must have PARAM, <method param index>
                            if (paramSplit.Length < 2)
                            {
                                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, the 2nd PARAM macro parameter must be the numeric index of a method parameter (base 1). Ex: {PARAM|1|foo}.");
                            }

                            // Param Index must be valid number
                            if (!int.TryParse(paramSplit[1], out paramIx))
                            {
                                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, the 2nd PARAM macro parameter must be the numeric index of a method parameter (base 1). Ex: {PARAM|1|foo}.");

                            }

                            // Param Index must point to a valid method param
                            if (paramIx < 0 || paramIx >= minfos.Length)
                            {
                                // The accepted index is 0 through parameter count minus one. For a
                                // two-parameter method, indexes 0 and 1 pass and 2 throws.
                                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, the PARAM macro parameter's method parameter index value is range for the number of method parameters. Ex: {PARAM|1|foo}.");
                            }

                            // Only can have 1 param macro for a particular param index
                            if (paramsFound.ContainsKey(paramIx))
                            {
                                // Each parameter may be named by at most one PARAM macro, so
                                // "{PARAM|0|a}{PARAM|0|b}" fails on the second.
                                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has more than one PARAM macro which specifies method parameter index " + paramIx + ".");
                            }
                            paramsFound.Add(paramIx, null);

                            // ScriptBoolean parameters optionally have a macro for replacing the script Boolean constants
                            if (minfos[paramIx].ParameterType == typeof(ScriptBoolean))
                            {
                                // A ScriptBoolean parameter needs five parts: PARAM, index,
                                // default and two texts. For example, "{PARAM|0|false|on|off}"
                                // splits into 5 parts, and part 2 ("false") must parse as a bool.
                                if (paramSplit.Length != 5)
                                {
                                    throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, PARAM macros for ScriptBoolean types must have 5 parameters. Ex: {param|1|false|on|offp}.");
                                }
                                bool b;
                                if(!Boolean.TryParse(paramSplit[2], out b))
                                {
                                    throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, The 3rd PARAM macro parameter for ScriptBoolean types must be true or false. Ex: {PARAM|1|false|on|off}.");
                                }
                            }
                            // PARAM macros must have 3  if not ScriptBoolean type
                            else if(paramSplit.Length != 3)
                            {
                                // Every other parameter type needs exactly three parts, as in
                                // "{PARAM|1|99}".
                                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, PARAM macros must have 3 parameters. Ex: {PARAM|1|99}.");
                            }
                        }

                        // Only PARAM and NAME are accepted here, so INDEX and VALUE, which
                        // property templates allow, are rejected for methods.
                        if (paramSplit[0].ToUpper() != "PARAM" && paramSplit[0].ToUpper() != "NAME")
                        {
                            throw new FormatException("The '" + mi.Name + "' ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, macro has unknown macro type '"  + paramSplit[0] + "'.");
                        }


                        // valid macro, reset to the location to initial invalid position.
                        currentOpenBracketIx = -1;
                    }
                }
            }

            // First the end of the scan checks for a macro left open. Only if none is open does it
            // check parameter coverage.
            if (currentOpenBracketIx != -1)
            {
                throw new FormatException("The " + mi.Name + " ScriptObjectMethod attribute's scriptBuilderText parameter has an invalid format, missing '}'.");
            }
            else if(paramsFound.Count != minfos.Length)
            {
                // The indexes are unique and in range, so a count equal to the parameter count
                // means every parameter appears exactly once. For parameters (a,b), a template
                // with only "{PARAM|0|x}" gives count 1 and fails.
                throw new FormatException("The '" + mi.Name + "' ScriptObjectMethod attribute's scriptBuilderText parameter is missing a PARAM macro for one of the method parameters.");
 
            }
        }

        public String ScriptBuilderText { get { return _scriptBuilderText; } }

       
    }


    #endregion
}
