using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;


namespace ZenvoLia
{
    /// <summary>
    /// Placed on a method that may be called from a script, to describe one of its parameters.<br />
    /// One attribute is used for each parameter, in parameter order.
    /// </summary>
    [Serializable]
    [AttributeUsage( AttributeTargets.Method, AllowMultiple = true )]
    public class ScriptObjectMethodParameterAttribute : ScriptObjectNamedParameterBaseAttribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description )
         : base ( parameterName, description )
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        /// <param name="mask">A string representing the valid masking of texbox, when attribute set on a string paramater.  Zero represents a valid entry location, everything else represents a masked location</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description, string mask )
         : base ( parameterName, description, mask )
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        /// <param name="minimumNumericValue">Minimum value allowed, when attribute set on a number</param>
        /// <param name="maximumNumericValue">Maximum value allowed, when attribute set on a number</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description, double minimumNumericValue, double maximumNumericValue )
         : base ( parameterName, description, minimumNumericValue, maximumNumericValue )
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        /// <param name="minimumNumericValue">Minimum value allowed, when attribute set on a number</param>
        /// <param name="maximumNumericValue">Maximum value allowed, when attribute set on a number</param>
        /// <param name="displayTextArrayPropertyName">Name of property on the class that will return the parameter the list of text values displayable, with the integer index of the text looked up used as the imput, when attribute set on a number</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description, double minimumNumericValue, double maximumNumericValue, string displayTextArrayPropertyName )
         : base ( parameterName, description, minimumNumericValue, maximumNumericValue, displayTextArrayPropertyName )
        {
        }

        /// <summary>
        /// Constructor<br />
        /// <br />
        /// The valueList parameter is a String array where every two entries contains the value<br />
        /// and then text that will be displayed in the script editor for that value.  For example:<br />
        /// <br />
        /// new string [] { "C", "Cat", "D", "Dog" }<br />
        /// <br />
        /// The user will see "Cat" and "Dog", but the program will see "C" and "D"
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        /// <param name="valueList">List of value, display text pairs, when attribute set on a number</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description, string[] valueList )
         : base ( parameterName, description, valueList )
        {
        }

        /// <summary>
        /// Constructor<br />
        /// <br />
        /// The numberListValues and numberListNames parameter must have the same number of entries.<br />
        /// numberListValues is an array of numeric values. values and numberListValues must be the same length<br />
        /// that indicate the values allowed for the parameter<br />
        /// numberListNames is an array of names where the name at a position in the array is the text<br />
        /// the user sees in the script editor for that index<br />
        /// <br />
        /// This constructor is an alternative to the String[] valueList constructor where the parameter<br />
        /// name arrays are explictly numeric values
        /// </summary>
        /// <param name="parameterName">Name of Parameter</param>
        /// <param name="description">Description of Parameter</param>
        /// <param name="numberListValues">Numeric values allowed for the parameter, when attribute set on a number</param>
        /// <param name="numberListNames">list of names where the name at a position in the array</param>
        public ScriptObjectMethodParameterAttribute( string parameterName, string description, double[] numberListValues, string[] numberListNames )
         : base ( parameterName, description, numberListValues, numberListNames )
        {
        }
    }


    /// <summary>
    /// Placed on a property, class, constructor, or method to document how the
    /// programmatic element may be accessed from a script.
    /// </summary>
    [Serializable]
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true )]
    public class ScriptObjectExampleAttribute : Attribute
    {
        /// <summary>
        /// Name of this ScriptObjectExample
        /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description of this ScriptObjectExample
        /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Code used to demonstrate how the associated information can be accessed from a script
        /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        public string ExampleScript { get; set; }

        /// <summary>
        /// User provided order priority of this ScriptObjectExample (lower value means higher priority)
        /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Constructor
        /// /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        /// <param name="description">Description of the example</param>
        /// <param name="exampleScript">Example script code</param>
        /// <param name="displayOrder">Order to display examples in popup tooltips (lower number means higher priority)</param>
        public ScriptObjectExampleAttribute(string description, string exampleScript, int displayOrder) : this("Example", 
            description, exampleScript, displayOrder)
        {
            
        }
        
        /// <summary>
        /// Constructor
        /// /// <see cref="ZenvoLia.ScriptObjectExampleAttribute"/>
        /// </summary>
        /// <param name="name">Name of the example</param>
        /// <param name="description">Description of the example</param>
        /// <param name="exampleScript">Example script code</param>
        /// <param name="displayOrder">Order to display examples in popup tooltips (lower number means higher priority)</param>
        public ScriptObjectExampleAttribute( string name, string description, string exampleScript, int displayOrder )
        {
            // The three-argument constructor reaches here with the name "Example". DisplayOrder is
            // used as given, with a lower value shown first.
            Name = name;
            Description = description;
            ExampleScript = exampleScript;
            DisplayOrder = displayOrder;
        }
    }


    /// <summary>
    /// A collection of information that describes a constructor.<br />
    /// <br />
    /// these classes are available for symantec analysis and not generally used by the end user.
    /// </summary>
    [Serializable]
    public class ScriptObjectConstructorInfo
    {
        /// <summary>
        /// Attribute placed on the constructor<br />
        /// <br />
        /// See Also:  <see cref="ZenvoLia.ScriptObjectConstructorAttribute"/> and <see cref="ZenvoLia.ScriptObjectMethodAttribute"/>
        /// </summary>
        public ScriptObjectConstructorAttribute Attribute;

        /// <summary>
        /// Each parameter attribute in parameter order<br />
        /// <br />
        /// See Also:  <see cref="ZenvoLia.ScriptObjectConstructorParameterAttribute"/> and <see cref="ZenvoLia.ScriptObjectMethodParameterAttribute"/>
        /// </summary>
        public ScriptObjectConstructorParameterAttribute[] ParameterAttributes;

        /// <summary>
        /// A list of the types of the constructor parameters
        /// </summary>
        public Type[] ParameterTypes;

    }


    /// <summary>
    /// A collection of information that describes a property.<br />
    /// <br />
    /// these classes are available for symantec analysis and not generally used by the end user.
    /// </summary>
    [Serializable]
    public class ScriptObjectPropertyInfo
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public String PropertyName;

        /// <summary>
        /// Can Get Property Value
        /// </summary>
        public Boolean CanRead;

        /// <summary>
        /// Can Set Property Value
        /// </summary>
        public Boolean CanWrite;

        /// <summary>
        /// Attribute placed on the property<br />
        /// <br />
        /// See Also:  <see cref="ZenvoLia.ScriptObjectPropertyAttribute"/>
        /// </summary>
        public ScriptObjectPropertyAttribute Attribute;

        /// <summary>
        /// Aseembly qualified name for the type of this property
        /// </summary>
        public string AssemblyQualifiedName;

        /// <summary>
        /// Optionally passed to assist in type safety
        /// </summary>
        public string FullTypeName;

        /// <summary>
        /// Optionally passed to assist in type safety
        /// </summary>
        public System.Type KnownType;

        /// <summary>
        /// Valid for static class members
        /// </summary>
        public bool IsReadStatic;

        /// <summary>
        /// Valid for static class members
        /// </summary>
        public bool IsWriteStatic;

        /// <summary>
        /// Can not be used because it is obsolete
        /// </summary>
        public bool IsObsolete;

        /// <summary>
        /// Meta-info for the language server to determine of this is a class field
        /// </summary>
        public bool IsClassMember;

        /// <summary>
        /// Return the name of this property
        /// </summary>
        /// <returns>Name of this property</returns>
        public override string ToString()
        {
            // A non-empty ParameterName on the attribute takes precedence over the reflected
            // property name. A null attribute or an empty ParameterName falls back to
            // PropertyName.
            if ( !( Attribute == null ) && !( String.IsNullOrEmpty ( Attribute.ParameterName ) == true ) )
            {
                return ( Attribute.ParameterName );
            }

            return ( PropertyName );
        }


        /// <summary>
        /// A cleaner name for this type
        /// </summary>
        public string TypeName
        {
            get
            {
                // FullTypeName is optional, but this getter needs it; a null value throws here.
                // For example, "System.Int32" gives "Int32", and a name with no dot is returned
                // whole.
                int i = FullTypeName.LastIndexOf ( '.' );
                if ( i > -1 )
                {
                    return ( FullTypeName.Substring ( i + 1 ) );
                }

                return ( FullTypeName );
            }
        }

        /// <summary>
        /// Is an array value
        /// </summary>
        public bool IsArray
        {
            get
            {
                // This is decided from KnownType alone. FullTypeName has no part in it.
                return ScriptObject.IsScriptArray ( KnownType );
            }
        }

    }


    /// <summary>
    /// A collection of information that describes a metod.<br />
    /// <br />
    /// these classes are available for symantec analysis and not generally used by the end user.
    /// </summary>
    [Serializable]
    public class ScriptObjectMethodInfo
    {
        /// <summary>
        /// Name of the method
        /// </summary>
        public String MethodName;

        /// <summary>
        /// Attribute placed on the method<br />
        /// <br />
        /// See Also:  <see cref="ZenvoLia.ScriptObjectMethodAttribute"/> and <see cref="ZenvoLia.ScriptObjectConstructorAttribute"/>
        /// </summary>
        public ScriptObjectMethodAttribute Attribute;

        /// <summary>
        /// Each parameter attribute in parameter order<br />
        /// <br />
        /// See Also:  <see cref="ZenvoLia.ScriptObjectConstructorParameterAttribute"/> and <see cref="ZenvoLia.ScriptObjectMethodParameterAttribute"/>
        /// </summary>
        public ScriptObjectMethodParameterAttribute[] ParameterAttributes;

        /// <summary>
        /// A list of the types of the method parameters
        /// </summary>
        public Type[] ParameterTypes;

        /// <summary>
        /// Aseembly qualified name for the return type of this method
        /// </summary>
        public string AssemblyQualifiedName;

        /// <summary>
        /// Optionally passed to assist in type safety
        /// </summary>
        public string FullReturnTypeName;

        /// <summary>
        /// Optionally passed to assist in type safety
        /// </summary>
        public System.Type KnownReturnType;

        /// <summary>
        /// Valid for static class members
        /// </summary>
        public bool IsStatic;

        /// <summary>
        /// Can not be used because it is obsolete
        /// </summary>
        public bool IsObsolete;

        /// <summary>
        /// return the string type of the return value
        /// </summary>
        public string ShortReturnTypeName
        {
            get
            {
                // FullReturnTypeName has to be set before this is read; a null value throws on the
                // LastIndexOf call.
                string returnTypeName = FullReturnTypeName;
                // Only the text after the last dot is kept. For example, "System.String" gives
                // "String".
                int dot = returnTypeName.LastIndexOf('.');
                if (dot > -1) 
                { returnTypeName = returnTypeName.Substring(dot+1);
                }
                // After the namespace is removed, a leading "Script" (6 characters) is dropped.
                // For example, "ZenvoLia.ScriptNumber" gives "ScriptNumber" and then "Number". A
                // name that is exactly "Script" gives an empty string.
                if (returnTypeName.StartsWith("Script"))
                { returnTypeName = returnTypeName.Substring(6);
                }
                return (returnTypeName);
            }
        }

        /// <summary>
        /// Return the name of this method
        /// </summary>
        /// <returns>Name of this method</returns>
        public override string ToString()
        {
            // A non-empty DisplayName on the attribute takes precedence over MethodName. A null
            // attribute or an empty DisplayName falls back to MethodName.
            if ( !( Attribute == null ) && !( String.IsNullOrEmpty ( Attribute.DisplayName ) == true ) )
            {
                return( Attribute.DisplayName );
            }

            return ( MethodName );
        }
    }


    /// <summary>
    /// Base class of all script accessible objects that are passed by reference.<br />
    /// <br />
    /// Property, indexer and method access is resolved through <see cref="ZenvoLia.ScriptObject"/>
    /// </summary>
    [Serializable]
    [ScriptObjectClass("Object", "This is the base script object class which all other script accessible objects inherit.  It can not be instantiated from a script.")]
    public abstract class ScriptMarshalByRefObject : MarshalByRefObject, IScriptObject, ISerializable, ISerialize, System.ICloneable 
    {
        /// <summary>
        /// These three caches are per instance and start empty; each is built on the first read of
        /// its property. They are ordinary fields, so they are also among the members that
        /// GetObjectData writes.
        /// </summary>
        private List<ScriptObjectConstructorInfo > _scriptObjectConstructorsCache;
        private List<ScriptObjectMethodInfo> _scriptObjectMethodsCache;
        private Dictionary<string, ScriptObjectPropertyInfo > _scriptObjectPropertiesCache;

        /// <summary>
        /// Constructor
        /// </summary>
        protected ScriptMarshalByRefObject ()
        {
        }

        /// <summary>
        /// Restores the fields that GetObjectData stored; the deserialization constructor of a derived class calls it
        /// </summary>
        /// <param name="info">serialization data</param>
        /// <param name="context">serialization context</param>
        protected ScriptMarshalByRefObject ( SerializationInfo info, StreamingContext context )
        {
            // Rebuilds the fields from the single object array that GetObjectData stored under
            // "o". PopulateObjectMembers pairs values with members by position, so both sides must
            // use the same key and GetSerializableMembers on the same runtime type. If a derived
            // class adds, removes or reorders serializable fields, older data no longer lines up
            // with the member list.
            FormatterServices.PopulateObjectMembers ( this, FormatterServices.GetSerializableMembers ( GetType (), context ), (object []) info.GetValue ( "o", typeof ( object [] ) ) );
        }

        /// <summary>
        /// The type of this object
        /// </summary>
        public virtual string TypeName
        {
            get
            {
                // GetType gives the runtime derived type, not this base class, so each subclass
                // reports its own short name.
                return( ScriptObject.GetShortTypeName ( GetType ().Name ) );
            }
        }

        /// <summary>
        /// The class attribute documentation for this type
        /// </summary>
        public virtual string ScriptObjectDescription
        {
            get
            {
                // This reads the class attribute of the runtime type. A subclass without its own
                // attribute gets whatever GetScriptObjectDescription returns for it.
                return ( ScriptObject.GetScriptObjectDescription ( GetType () ) );
            }
        }

        /// <summary>
        /// The class attribute display name for this type
        /// </summary>
        public virtual string ScriptObjectDisplayName
        {
            get
            {
                // This is looked up on the runtime type, like ScriptObjectDescription.
                return ( ScriptObject.GetScriptObjectDisplayName ( GetType () ) );
            }
        }

        /// <summary>
        /// Gets a list of public constuctors from a class
        /// </summary>
        public virtual List<ScriptObjectConstructorInfo> ScriptObjectConstructors
        {
            get
            {
                // Built once per instance from the runtime type, so a derived class gets its own
                // members.
                if ( _scriptObjectConstructorsCache == null )
                {
                    _scriptObjectConstructorsCache = ScriptObject.GetScriptObjectConstructors ( GetType () );
                }

                // This returns the cached list itself, not a copy. Changes a caller makes to it
                // show up in every later read on this instance.
                return ( _scriptObjectConstructorsCache );
            }
        }



        /// <summary>
        /// Gets a list of public methods from a class
        /// </summary>
        public virtual List<ScriptObjectMethodInfo> ScriptObjectMethods
        {
            get
            {
                if ( _scriptObjectMethodsCache == null )
                {
                    // Built on first use only; later reads copy this list.
                    _scriptObjectMethodsCache = ScriptObject.GetScriptObjectMethods ( GetType () );
                }

                // A fresh list is returned each time, so callers may add or remove entries without
                // touching the cache. The copy is shallow: the ScriptObjectMethodInfo objects are
                // shared with the cache.
                return ( new List<ScriptObjectMethodInfo> ( _scriptObjectMethodsCache ) );
            }
        }


        /// <summary>
        /// Gets a list of public properties from a class
        /// </summary>
        public virtual Dictionary<string, ScriptObjectPropertyInfo >  ScriptObjectProperties
        {
            get
            {
                if ( _scriptObjectPropertiesCache == null )
                {
                    // Built on first use only; later reads copy this dictionary.
                    _scriptObjectPropertiesCache = ScriptObject.GetScriptObjectProperties ( GetType () );
                }

                // The copy shares the ScriptObjectPropertyInfo values with the cache. The
                // Dictionary copy constructor uses the default key comparer, not the cache's
                // comparer, so any case-insensitive lookup set up by GetScriptObjectProperties is
                // not carried over.
                return ( new Dictionary <string, ScriptObjectPropertyInfo > ( _scriptObjectPropertiesCache ) );
            }
        }


        /// <summary>
        /// Create a copy of the current object
        /// </summary>
        /// <returns>copy of the object</returns>
        public virtual object Clone()
        {
            // The copy is made by ScriptObject.Clone, so it depends on this type being
            // serializable through GetObjectData.
            return ( ScriptObject.Clone ( this ) );
        }

        /// <summary>
        /// Serializes object, returning a byte array
        /// </summary>
        /// <returns>serialized object</returns>
        public virtual byte[] Serialize()
        {
            // The bytes come from ScriptObject.Serialize, which reaches this object's fields
            // through GetObjectData.
            return ( ScriptObject.Serialize ( this ) );
        }


        /// <summary>
        /// Gets the value of a property from this object
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="result">property value</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult GetProperty ( string propertyName, out IScriptObject result )
        {
            // All member access goes through the static ScriptObject helpers. Because these
            // methods are virtual, a derived class can intercept a name before the reflection
            // lookup.
            return ( ScriptObject.GetProperty ( this, propertyName, out result ) );
        }


        /// <summary>
        /// Gets the value of a property from this object
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="index">index values</param>
        /// <param name="result">property value</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult GetProperty ( string propertyName, object [] index, out IScriptObject result )
        {
            // The index values are passed through as given; their count and types must fit the
            // property's parameters.
            return ( ScriptObject.GetProperty ( this, propertyName, index, out result ) );
        }


        /// <summary>
        /// Sets the value of a property of this object
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="value">property value</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult SetProperty ( string propertyName, IScriptObject value )
        {
            // A null index selects the plain, non-indexed form of the property.
            return ( ScriptObject.SetProperty ( this, propertyName, value, null ) );
        }


        /// <summary>
        /// Sets the value of a property of this object
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="value">property value</param>
        /// <param name="index">index values</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult SetProperty ( string propertyName, IScriptObject value, object [] index )
        {
            return ( ScriptObject.SetProperty ( this, propertyName, value, index ) );
        }


        /// <summary>
        /// Gets a value from this ScriptObject, using a index value
        /// </summary>
        /// <param name="index">Index value</param>
        /// <param name="result">indexer value</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult GetIndexer ( int index, out IScriptObject result )
        {
            // Integer indexer access is separate from named properties; the ScriptObject helper
            // resolves the index against this object.
            return ( ScriptObject.GetIndexer ( this, index, out result ) );
        }


        /// <summary>
        /// Sets a value for this ScriptObject, using an index value
        /// </summary>
        /// <param name="index">Index value</param>
        /// <param name="value">indexer value</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult SetIndexer ( int index, IScriptObject value )
        {
            return ( ScriptObject.SetIndexer ( this, index, value ) );
        }


        /// <summary>
        /// Invokes a method on this object
        /// </summary>
        /// <param name="methodName">name of the  method to invoke</param>
        /// <param name="parameters">the methods parameters</param>
        /// <param name="result">return value of the method</param>
        /// <returns>Return code</returns>
        public virtual ScriptObjectInvokeResult InvokeMethod ( string methodName, IScriptObject [] parameters, out IScriptObject result )
        {
            // The parameters and result are script objects, and ScriptObject.InvokeMethod handles
            // finding the method and converting the arguments.
            return ( ScriptObject.InvokeMethod ( this, methodName, parameters, out result ) );
        }


        /// <summary>
        /// Determines whether a type is a .net numeric datatype
        /// </summary>
        /// <param name="type">type to check</param>
        /// <returns>true when the type is numeric</returns>
        protected static bool IsNumericDataType ( Type type )
        {
            // Only an exact match on one of these eleven types counts. Enums, Nullable numeric
            // types, Char, Boolean and IntPtr all return false.
            if ( ( type == typeof ( System.Decimal )) || ( type == typeof ( System.Single )) || ( type == typeof ( System.Double ))
                 || ( type == typeof ( System.Int16 ) ) || ( type == typeof ( System.Int32 ) ) || ( type == typeof ( System.Int64 ) )
                 || ( type == typeof ( System.UInt16 ) ) || ( type == typeof ( System.UInt32 ) ) || ( type == typeof ( System.UInt64 ) )
                 || ( type == typeof ( System.Byte ) ) || ( type == typeof ( System.SByte ) ) )
            {
                return ( true );
            }

            return ( false );
        }


        /// <summary>
        /// Converts the script object to a .net string
        /// </summary>
        /// <returns>.net string</returns>
        public virtual string ToPrimitiveString ()
        {
            // By default this falls back to ToString, so unlike the other ToPrimitive methods it
            // never throws for an unconvertible type.
            return ( ToString () );
        }


        /// <summary>
        /// Converts the script object to an equivalent .net Int32 datatype
        /// </summary>
        /// <returns>.net Int32 (IScriptNumber, ScriptString, ScriptBoolean, ScriptVariant override this method)</returns>
        public virtual int ToPrimitiveInt32 ()
        {
            // The base class has no numeric form. Script types that can convert override this
            // method, and all others throw with the type name in the message.
            throw new Exception ( TypeName + " can not be converted to a Number datatype." );
        }


        /// <summary>
        /// Converts the script object to an equivalent .net Boolean datatype
        /// </summary>
        /// <returns>.net Boolean (IScriptNumber, ScriptString, ScriptBoolean, ScriptVariant override this method)</returns>
        public virtual bool ToPrimitiveBoolean ()
        {
            // Same as ToPrimitiveInt32: only overriding types can convert, and the rest throw.
            throw new Exception ( TypeName + " can not be converted to a Boolean datatype." );
        }


        /// <summary>
        /// Converts the script object to an equivalent .net Double datatype
        /// </summary>
        /// <returns>.net Double (IScriptNumber, ScriptString, ScriptBoolean, ScriptVariant override this method)</returns>
        public virtual double ToPrimitiveDouble ()
        {
            // Same as ToPrimitiveInt32: only overriding types can convert, and the rest throw.
            throw new Exception ( TypeName + " can not be converted to a Number datatype." );
        }


        /// <summary>
        /// Converts the script object to an equivalent .net Object datatype
        /// </summary>
        /// <returns>a .net primitive object</returns>
        public virtual object ToPrimitiveObject ()
        {
            // Types with no .NET primitive form throw here unless they override this method.
            throw new Exception ( TypeName + " can not be converted to a primitive .net datatype." );
        }


        /// <summary>
        /// Override to establish how long-lived (or not) this class should be
        /// </summary>
        /// <returns>object lifetime descriptor</returns>

        public override object InitializeLifetimeService ()
        {
            // Returning the base lease keeps the default remoting lifetime, so a remote proxy can
            // lose this object once the lease expires. Returning null here would instead keep it
            // alive for the life of its application domain.
            return ( base.InitializeLifetimeService () );
        }


        /// <summary>
        /// Converted to a string for display, with options
        /// </summary>
        /// <param name="attribute">property attribute information</param>
        /// <returns>display string</returns>
        public virtual string ToDisplayString ( ScriptObjectPropertyAttribute attribute )
        {
            // The attribute supplies the display options, and the formatting itself is done in
            // ScriptObject.ToDisplayString.
            return ( ScriptObject.ToDisplayString ( this, attribute ) );
        }


        /// <summary>
        /// Adds the serializable fields of this object to the serialization data
        /// </summary>
        /// <param name="info">serialization data</param>
        /// <param name="context">serialization context</param>
        public void GetObjectData ( SerializationInfo info, StreamingContext context )
        {
            // Every serializable field of the runtime type, including those of derived classes,
            // goes into one object array under the key "o". The deserialization constructor reads
            // it back in the same member order, so the key and the GetSerializableMembers call
            // here must stay in step with it.
            info.AddValue("o", FormatterServices.GetObjectData ( this, FormatterServices.GetSerializableMembers ( GetType (), context ) ) );
        }
    }
}
