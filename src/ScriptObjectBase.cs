using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Data;

namespace ZenvoLia
{
  /// <summary>
  /// Base class for all Script Objects.  This class provides an implementation for virtually all methods
  /// in the IScriptObject.  If one wants to create a new type and have it directly extend IScriptObject you
  /// can simply extend this type put still implement IScriptObject.
  /// </summary>
  public abstract class ScriptObject : IScriptObject
  {
    /// <summary>
    /// Creates a copy of the specified object.  This type supports cloning via serialization/deserialization
    /// so any of the handlers that are attached to the object events can not be cloned, the source object
    /// must be flagged with a serializable attribute, and the source object must be binary serializable.  
    /// Please note that the source object should not generate a recursive serialization sequence, which
    /// can not be addressed by this type. 
    /// </summary>
    /// <returns></returns>
    public virtual object Clone()
    {
      return Clone(this);
    }


    /// <summary>
    /// Creates a copy of the specified object.  This type supports cloning via serialization/deserialization
    /// so any of the handlers that are attached to the object events can not be cloned, the source object
    /// must be flagged with a serializable attribute, and the source object must be binary serializable.  
    /// Please note that the source object should not generate a recursive serialization sequence, which
    /// can not be addressed by this type. 
    /// </summary>
    /// <returns></returns>
    public static object Clone(IScriptObject o)
    {
      // Every failure, including the ArgumentException for a non-serializable type, is rethrown as
      // NotSupportedException with the original as the inner exception.
      try
      {
        return ScriptObject.Deserialize(o.Serialize());
      }
      catch (Exception ex)
      {
        throw new NotSupportedException("The '" + o.GetType().Name + "' type does not support cloning via serialization/deserialization.", ex);
      }
    }


    /// <summary>
    /// Creates a copy of the specifed object.  This method will check for common Script Object object types
    /// and perform an efficient local cloning operation.  If the type is unknown them the Serialize()
    /// and Deserialize() methods of the source object will be used.
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public static IScriptObject CloneLocally(IScriptObject o)
    {
      // Known script value types are rebuilt from their primitive value instead of a serialization
      // round trip. The is checks also match subclasses, which come back as the base script type
      // rather than their own type.
      if (o is ScriptString)
      {
        return new ScriptString((string)(ScriptString)o);
      }
      if (o is ScriptNumber)
      {
        return new ScriptNumber((double)(ScriptNumber)o);
      }
      if (o is ScriptBoolean)
      {
        return new ScriptBoolean((bool)(ScriptBoolean)o);
      }
      if (o is ScriptDateTime)
      {
        return new ScriptDateTime((DateTime)(ScriptDateTime)o);
      }
      if (o is ScriptTimeSpan)
      {
        return new ScriptTimeSpan((TimeSpan)(ScriptTimeSpan)o);

      }
      if (o is ScriptByteArray)
      {
        // A new array is filled so the clone never shares storage with the array the conversion
        // returns; writes to one cannot show up in the other.
        byte[] bytes = (byte[])((ScriptByteArray)o);
        byte[] clone = new byte[bytes.Length];

        Buffer.BlockCopy(bytes, 0, clone, 0, bytes.Length);
        return new ScriptByteArray(clone);
      }


      // Every other type falls back to the object's own, possibly overridden, Serialize and fails
      // the same way for a type that is not serializable.
      return ScriptObject.Deserialize(o.Serialize());
    }


    /// <summary>
    /// Retrieves the object at the specified index.  
    /// </summary>
    /// <param name="index">The index of the item to be retrieved.</param>
    /// <returns>The ScriptObjectInvokeResult to enum and value.</returns>
    public virtual ScriptObjectInvokeResult GetIndexer(int index, out IScriptObject result)
    {
      return ScriptObject.GetIndexer(this, index, out result);
    }


    /// <summary>
    /// Retrieves the object at the specified index.  
    /// </summary>
    /// <param name="index">The index of the item to be retrieved.</param>
    /// <returns>The ScriptObjectInvokeResult to enum and value.</returns>
    public static ScriptObjectInvokeResult GetIndexer(IScriptObject o, int index, out IScriptObject result)
    {
      // C# emits DefaultMemberAttribute naming the indexer, Item by default, on types that declare
      // one. Unlike the other failures in this class, a type without an indexer throws instead of
      // returning a result code.
      string defaultMemberName = getDefaultMemberName(o.GetType());

      if (defaultMemberName == null)
        throw new Exception("The attempt to retrieve index " + index + " from type " + o.GetType().Name + " failed because the type does not contain an indexer.");

      // The indexer goes through GetProperty, so it must return an IScriptObject and carry
      // ScriptObjectPropertyAttribute like any other property.
      return ScriptObject.GetProperty(o, defaultMemberName, new object[1] { index }, out result);
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public virtual ScriptObjectInvokeResult GetProperty(string propertyName, out IScriptObject result)
    {
      return ScriptObject.GetProperty(this, propertyName, null, out result);
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="o">The object implementing IScriptObject that will have the property unpacked.</param>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public static ScriptObjectInvokeResult GetProperty(IScriptObject o, string propertyName, out IScriptObject result)
    {
      return ScriptObject.GetProperty(o, propertyName, null, out result);
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public virtual ScriptObjectInvokeResult GetProperty(string propertyName, object[] index, out IScriptObject result)
    {
      return ScriptObject.GetProperty(this, propertyName, index, out result);
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="o">The object implementing IScriptObject that will have the property unpacked.</param>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public static ScriptObjectInvokeResult GetProperty(IScriptObject o, string propertyName, object[] index, out IScriptObject result)
    {
      result = null;

      // Each level is searched with DeclaredOnly, starting at the runtime type, so the
      // most-derived declaration of the name wins and a same-named property lower in the hierarchy
      // is never considered. The walk stops before MarshalByRefObject, so it and the types above
      // it are not searched. The name matches ignoring case.
      PropertyInfo info = null;

      /// search the type and its base types
      for (Type t = o.GetType(); (info == null) && (t != null) && (t != typeof(MarshalByRefObject)); info = t.GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), t = t.BaseType) { }

      // The checks run in a fixed order, readability, type, attribute, and the first failure
      // decides the result code. result stays null on every failure.
      if (info == null)
      {
        return ScriptObjectInvokeResult.UndefinedMember;
      }
      else
      {
        if (!info.CanRead)
        {
          return ScriptObjectInvokeResult.IsWriteOnly;
        }

        if (!typeof(IScriptObject).IsAssignableFrom(info.PropertyType))
        {
          return ScriptObjectInvokeResult.InvalidType;
        }

        if (info.GetCustomAttributes(typeof(ScriptObjectPropertyAttribute), false).Length == 0)
        {
          return ScriptObjectInvokeResult.MissingScriptPropertyAttribute;
        }

        // index goes straight to the getter: null for a plain property, a one-element array from
        // GetIndexer for the default indexer.
        result = (IScriptObject)info.GetValue(o, index);
        return ScriptObjectInvokeResult.Success;
      }
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type. 
    /// </summary>
    /// <param name="methodName"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public virtual ScriptObjectInvokeResult InvokeMethod(string methodName, IScriptObject[] parameters, out IScriptObject result)
    {
      // The IScriptObject array is passed as object[] through array covariance; it is not copied.
      return ScriptObject.InvokeMethod(this, methodName, parameters, out result);
    }


    /// <summary>
    /// Retrieves the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type. 
    /// </summary>
    /// <param name="o">The object implementing IScriptObject that will have the method unpacked.</param>
    /// <param name="methodName"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static ScriptObjectInvokeResult InvokeMethod(IScriptObject o, string methodName, object[] parameters, out IScriptObject result)
    {
      result = null;

      Type t = o.GetType();
      // parameters must not be null, because GetMethodInfo reads its length. Overloads are chosen
      // by the runtime types of the arguments.
      MethodInfo info = GetMethodInfo(t, methodName,
        BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public, parameters);
      // Any method with this name that did not fit, whether by count or by argument type, is
      // reported as WrongNumberOfArguments; UndefinedMember means no method of that name exists at
      // all.
      if (info == null)
      {
        // check to see if a method with that name exists but a confictinu overload exists
        MemberInfo[] mInfos = t.GetMember(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);

        foreach (MemberInfo mi in mInfos)
        {
          if (mi.MemberType == System.Reflection.MemberTypes.Method)
          {
            return ScriptObjectInvokeResult.WrongNumberOfArguments;
          }
        }

        return ScriptObjectInvokeResult.UndefinedMember;
      }

      // The attribute is checked only after overload resolution, so when the best fit is
      // unattributed the call fails here instead of falling back to an attributed overload.
      if (info.GetCustomAttributes(typeof(ScriptObjectMethodAttribute), false).Length == 0)
      {
        return ScriptObjectInvokeResult.MissingScriptMethodAttribute;
      }

      // The return type is checked before invoking, so a method with an unsupported return type is
      // never run and causes no side effects. A void method succeeds with result left null.
      if (info.ReturnType == typeof(void))
      {
        // Exceptions thrown by the target arrive wrapped in TargetInvocationException.
        info.Invoke(o, parameters);
      }
      else if (typeof(IScriptObject).IsAssignableFrom(info.ReturnType))
      {
        result = (IScriptObject)info.Invoke(o, parameters);
      }
      else
      {
        return ScriptObjectInvokeResult.InvalidType;
      }

      return ScriptObjectInvokeResult.Success;
    }


    /// <summary>
    /// Gets the Script Object Constructor attributes that are assigned to the current type.
    /// </summary>
    public virtual List<ScriptObjectConstructorInfo> ScriptObjectConstructors
    {
      get
      {
        // Uses the runtime type, so a subclass reports its own constructors and the IScriptObject
        // check always passes.
        return GetScriptObjectConstructors(this.GetType());
      }
    }


    /// <summary>
    /// Gets the Script Object Constructor attributes that are assigned to the specified Script Object
    /// based type.
    /// </summary>
    /// <param name="t">The source type.</param>
    /// <returns>A list of constructor attributes.</returns>
    public static List<ScriptObjectConstructorInfo> GetScriptObjectConstructors(Type type)
    {
      return GetScriptObjectConstructors(type, true);
    }


    public static List<ScriptObjectConstructorInfo> GetScriptObjectConstructors(Type type, bool enforceScriptObjectType)
    {
      // With enforceScriptObjectType false the scan runs on any type, but its marked members must
      // still take IScriptObject parameters or the scan throws.
      if (enforceScriptObjectType)
      {
        if (!typeof(IScriptObject).IsAssignableFrom(type))
        {
          throw new ArgumentException("The type must implement IScriptObject.", "type");
        }
      }

      List<ScriptObjectConstructorInfo> results = new List<ScriptObjectConstructorInfo>();

      // Only public instance constructors marked with ScriptObjectConstructorAttribute are
      // reported; when several such attributes exist only the first is used.
      ConstructorInfo[] infos = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
      for (int infosx = 0; infosx < infos.Length; infosx++)
      {
        ScriptObjectConstructorAttribute[] attributes = (ScriptObjectConstructorAttribute[])infos[infosx].GetCustomAttributes(typeof(ScriptObjectConstructorAttribute), false);

        if (attributes.Length > 0)
        {
          ScriptObjectConstructorInfo info = new ScriptObjectConstructorInfo();

          info.Attribute = attributes[0];

          ScriptObjectConstructorParameterAttribute[] paramAttributes =
            (ScriptObjectConstructorParameterAttribute[])infos[infosx].GetCustomAttributes(typeof(ScriptObjectConstructorParameterAttribute), false);
          System.Reflection.ParameterInfo[] parameterProperties = infos[infosx].GetParameters();

          info.ParameterAttributes = new ScriptObjectConstructorParameterAttribute[parameterProperties.Length];
          info.ParameterTypes = new Type[parameterProperties.Length];

          // Arrays are filled by Position so they follow the signature order. Parameter attributes
          // are matched by name, ignoring case, and the first match wins. A parameter that is not
          // an IScriptObject aborts the whole listing, while a missing parameter attribute only
          // produces a placeholder whose text carries the error.
          foreach (ParameterInfo param in parameterProperties)
          {
            int paramPosition = param.Position;

            if (!typeof(IScriptObject).IsAssignableFrom(param.ParameterType))
            {
              throw new Exception("The constructor '" + infos[infosx].Name + "' contains the parameter '" + param.Name + "' that does not implement the IScriptObject type.");
            }

            foreach (ScriptObjectConstructorParameterAttribute paramAttr in paramAttributes)
            {
              if (paramAttr.ParameterName.Equals(param.Name, StringComparison.OrdinalIgnoreCase))
              {
                info.ParameterAttributes[paramPosition] = paramAttr;
                break;
              }
            }

            info.ParameterTypes[paramPosition] = param.ParameterType;

            if (info.ParameterAttributes[paramPosition] == null)
            {
              info.ParameterAttributes[paramPosition] = new ScriptObjectConstructorParameterAttribute(param.Name,
                  "Error: The constructor '" + infos[infosx].Name + "' is missing a ScriptObjectMethodParameterAttribute for '" + param.Name + "'.");
            }
          }
          results.Add(info);
        }
      }


      return results;
    }


    /// <summary>
    /// Gets the description that is stored in the ScriptObjectClassAttribute for the current type. If no attribute is found, a 
    /// blank string is returned.
    /// </summary>
    public string ScriptObjectDescription
    {
      get
      {
        return GetScriptObjectDescription(this.GetType());
      }
    }


    /// <summary>
    /// Gets the description that is stored in the ScriptObjectClassAttribute for the specified type.  If no attribute is found, a
    /// blank string is returned.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static string GetScriptObjectDescription(Type type)
    {
      return GetScriptObjectDescription(type, true);
    }


    public static string GetScriptObjectDescription(Type type, bool enforceScriptObjectType)
    {
      if (enforceScriptObjectType)
      {
        if (!typeof(IScriptObject).IsAssignableFrom(type))
        {
          throw new ArgumentException("The type must implement IScriptObject.", "type");
        }
      }

      // inherit is false, so a subclass without its own ScriptObjectClassAttribute gets an empty
      // string even if its base class has one.
      ScriptObjectClassAttribute[] classAttributes = (ScriptObjectClassAttribute[])type.GetCustomAttributes(typeof(ScriptObjectClassAttribute), false);

      if (classAttributes.Length > 0)
      {
        return classAttributes[0].Description;
      }

      return "";
    }


    /// <summary>
    /// Gets the display name that is stored in the ScriptObjectClassAttribute for the current type. If no attribute is found, a 
    /// blank string is returned.
    /// </summary>
    public string ScriptObjectDisplayName
    {
      get
      {
        return GetScriptObjectDisplayName(this.GetType());
      }
    }


    /// <summary>
    /// Gets the display name that is stored in the ScriptObjectClassAttribute for the specified type.  If no attribute is found, a
    /// blank string is returned.
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public static string GetScriptObjectDisplayName(Type type)
    {
      return GetScriptObjectDisplayName(type, true);
    }


    public static string GetScriptObjectDisplayName(Type type, bool enforceScriptObjectType)
    {
      if (enforceScriptObjectType)
      {
        if (!typeof(IScriptObject).IsAssignableFrom(type))
        {
          throw new ArgumentException("The type must implement IScriptObject.", "type");
        }
      }

      // As for the description, only an attribute declared on the type itself counts.
      ScriptObjectClassAttribute[] classAttributes = (ScriptObjectClassAttribute[])type.GetCustomAttributes(typeof(ScriptObjectClassAttribute), false);

      if (classAttributes.Length > 0)
      {
        return classAttributes[0].DisplayName;
      }

      return "";
    }


    /// <summary>
    /// Gets the Script Object Method attributes that are assigned to the current type.
    /// </summary>
    public virtual List<ScriptObjectMethodInfo> ScriptObjectMethods
    {
      get
      {
        return GetScriptObjectMethods(this.GetType());
      }
    }


    /// <summary>
    /// Gets the Script Object Method attributes that are assigned to the specified Script Object
    /// based type.
    /// </summary>
    /// <param name="t">The source type.</param>
    /// <returns>A list of method attributes.</returns>
    public static List<ScriptObjectMethodInfo> GetScriptObjectMethods(Type type)
    {
      return GetScriptObjectMethods(type, true);
    }


    public static List<ScriptObjectMethodInfo> GetScriptObjectMethods(Type type, bool enforceScriptObjectType)
    {
      if (enforceScriptObjectType)
      {
        if (!typeof(IScriptObject).IsAssignableFrom(type))
        {
          throw new ArgumentException("The type must implement IScriptObject.", "type");
        }
      }

      List<ScriptObjectMethodInfo> results = new List<ScriptObjectMethodInfo>();

      MethodInfo[] infos = type.GetMethods(BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
      for (int infosx = 0; infosx < infos.Length; infosx++)
      {
        // Methods returning anything other than IScriptObject or void are skipped before the
        // attribute is read, so such a method is left out silently even when it is marked.
        if (typeof(IScriptObject).IsAssignableFrom(infos[infosx].ReturnType) || infos[infosx].ReturnType == typeof(void))
        {
          ScriptObjectMethodAttribute[] attributes = (ScriptObjectMethodAttribute[])infos[infosx].GetCustomAttributes(typeof(ScriptObjectMethodAttribute), false);
          ObsoleteAttribute[] obsoleteAttributes = (ObsoleteAttribute[])infos[infosx].GetCustomAttributes(typeof(ObsoleteAttribute), false);

          if (attributes.Length > 0)
          {
            ScriptObjectMethodInfo info = new ScriptObjectMethodInfo();
            info.MethodName = infos[infosx].Name;
            info.Attribute = attributes[0];
            info.AssemblyQualifiedName = infos[infosx].ReturnType.AssemblyQualifiedName;
            info.FullReturnTypeName = infos[infosx].ReturnType.FullName;
            info.IsStatic = infos[infosx].IsStatic;
            info.IsObsolete = (obsoleteAttributes.Length > 0);

            ScriptObjectMethodParameterAttribute[] paramAttributes =
              (ScriptObjectMethodParameterAttribute[])infos[infosx].GetCustomAttributes(typeof(ScriptObjectMethodParameterAttribute), false);
            System.Reflection.ParameterInfo[] parameterProperties = infos[infosx].GetParameters();

            info.ParameterAttributes = new ScriptObjectMethodParameterAttribute[parameterProperties.Length];
            info.ParameterTypes = new Type[parameterProperties.Length];

            // Same parameter rules as for constructors: matched by Position and by name ignoring
            // case, a throw for a non-IScriptObject parameter, a placeholder for a missing
            // attribute.
            foreach (ParameterInfo param in parameterProperties)
            {
              int paramPosition = param.Position;

              if (!typeof(IScriptObject).IsAssignableFrom(param.ParameterType))
              {
                throw new Exception("The method '" + infos[infosx].Name + "' contains the parameter '" + param.Name + "' that does not implement the IScriptObject type.");
              }

              foreach (ScriptObjectMethodParameterAttribute paramAttr in paramAttributes)
              {
                if (paramAttr.ParameterName.Equals(param.Name, StringComparison.OrdinalIgnoreCase))
                {
                  info.ParameterAttributes[paramPosition] = paramAttr;
                  break;
                }
              }

              info.ParameterTypes[paramPosition] = param.ParameterType;

              if (info.ParameterAttributes[paramPosition] == null)
              {
                info.ParameterAttributes[paramPosition] = new ScriptObjectMethodParameterAttribute(param.Name,
                    "Error: The method '" + infos[infosx].Name + "' is missing a ScriptObjectMethodParameterAttribute for '" + param.Name + "'.");
              }
            }

            // KnownReturnType becomes the return type or its nearest base type in the namespace of
            // IScriptObject. An interface return type has no base type, so only the interface
            // itself is tried. If nothing matches, KnownReturnType is not assigned.
            if (infos[infosx].ReturnType == typeof(void))
            {
              info.KnownReturnType = infos[infosx].ReturnType;
            }
            else
            {
              // determine if we know the return type. We only need to check for the ISCript Object interface
              // members. 
              string knownNamespace = typeof(IScriptObject).Namespace;
              for (Type t = infos[infosx].ReturnType; t != null; t = t.BaseType)
              {
                if (t.Namespace == knownNamespace)
                {
                  info.KnownReturnType = t;
                  break;
                }
              }
            }

            results.Add(info);
          }
        }
      }

      return results;
    }


    /// <summary>
    /// Gets the Script Object Property attributes that are assigned to the current type.
    /// </summary>
    public virtual Dictionary<string, ScriptObjectPropertyInfo> ScriptObjectProperties
    {
      get
      {
        return GetScriptObjectProperties(this.GetType());
      }
    }


    /// <summary>
    /// Gets the Script Object Property attributes that are assigned to the specified Script Object
    /// based type.
    /// </summary>
    /// <param name="t">The source type.</param>
    /// <returns>A list of property attributes.</returns>
    public static Dictionary<string, ScriptObjectPropertyInfo> GetScriptObjectProperties(Type type)
    {
      return GetScriptObjectProperties(type, true);
    }


    public static Dictionary<string, ScriptObjectPropertyInfo> GetScriptObjectProperties(Type type, bool enforceScriptObjectType)
    {
      if (enforceScriptObjectType)
      {
        if (!typeof(IScriptObject).IsAssignableFrom(type))
        {
          throw new ArgumentException("The type must implement IScriptObject.", "t");
        }
      }

      // Keys compare ignoring case, in line with the case-insensitive lookup in GetProperty and
      // SetProperty. Add throws if two reported properties share a name apart from case.
      Dictionary<string, ScriptObjectPropertyInfo> results = new Dictionary<string, ScriptObjectPropertyInfo>(StringComparer.OrdinalIgnoreCase);

      System.Reflection.PropertyInfo[] infos = type.GetProperties(BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
      for (int infosx = 0; infosx < infos.Length; infosx++)
      {
        // Properties not typed as IScriptObject are skipped before the attribute is read.
        if (typeof(IScriptObject).IsAssignableFrom(infos[infosx].PropertyType))
        {
          ScriptObjectPropertyAttribute[] attributes = (ScriptObjectPropertyAttribute[])infos[infosx].GetCustomAttributes(typeof(ScriptObjectPropertyAttribute), false);
          ObsoleteAttribute[] obsoleteAttributes = (ObsoleteAttribute[])infos[infosx].GetCustomAttributes(typeof(ObsoleteAttribute), false);

          if (attributes.Length > 0)
          {
            ScriptObjectPropertyInfo info = new ScriptObjectPropertyInfo();
            info.PropertyName = infos[infosx].Name;
            info.CanRead = infos[infosx].CanRead;
            info.CanWrite = infos[infosx].CanWrite;
            info.Attribute = attributes[0];
            info.AssemblyQualifiedName = infos[infosx].PropertyType.AssemblyQualifiedName;
            info.FullTypeName = infos[infosx].PropertyType.FullName;
            // Only public accessors are read; a missing or non-public accessor leaves IsReadStatic
            // or IsWriteStatic unassigned.
            if (infos[infosx].GetGetMethod(false) != null)
              info.IsReadStatic = infos[infosx].GetGetMethod(false).IsStatic;
            if (infos[infosx].GetSetMethod(false) != null)
              info.IsWriteStatic = infos[infosx].GetSetMethod(false).IsStatic;
            info.IsObsolete = (obsoleteAttributes.Length > 0);
            info.IsClassMember = true;

            // determine if we know the return type. We only need to check for the ISCript Object interface
            // members. 
            string knownNamespace = typeof(IScriptObject).Namespace;
            // Same nearest-type rule as for method return types; KnownType is not assigned when no
            // type in the walk matches.
            for (Type t = infos[infosx].PropertyType; t != null; t = t.BaseType)
            {
              if (t.Namespace == knownNamespace)
              {
                info.KnownType = t;
                break;
              }
            }

            results.Add(infos[infosx].Name, info);
          }
        }
      }

      return results;
    }


    /// <summary>
    /// Serializes the Script Object using the standard binary serializer .NET binary serializer. The object
    /// must be flagged as serializable and has a bulit-in serialize/deserialize capability.  
    /// </summary>
    /// <returns>A stream containing the serialized data.</returns>
    public virtual byte[] Serialize()
    {
      return ScriptObject.Serialize(this);
    }


    /// <summary>
    /// Serializes the Script Object using the standard binary serializer .NET binary serializer. The object
    /// must be flagged as serializable.  The object must be implement ISerialize and have a 
    /// bulit-in serialize/deserialize capability.  
    /// </summary>
    /// <returns>A stream containing the serialized data.</returns>
    public static byte[] Serialize(IScriptObject o)
    {
      // Checked up front so a type without the Serializable attribute fails with an
      // ArgumentException rather than a formatter exception. Fields of the object must be
      // serializable as well, which this check does not cover.
      if (!o.GetType().IsSerializable)
      {
        throw new ArgumentException("The type must be serializable.", "source");
      }

      IFormatter formatter = new BinaryFormatter();

      using (MemoryStream mem = new MemoryStream())
      {
        // ToArray below returns only the bytes written, not the stream's spare capacity.
        formatter.Serialize(mem, o);
        // we don't need to dul stream invoke because the using will close
        // it automaticlaly.
        return mem.ToArray();
      }
    }


    /// <summary>
    /// Deserializes a stream created by the Serialize method, and returns the Script Object.  The stream
    /// must be created by the Serialize() method. 
    /// </summary>
    /// <param name="Data">Serialized data from the Meerkat Scripting System.</param>
    /// <returns>A de-serialized script object.</returns>
    public static IScriptObject Deserialize(byte[] serializedObjectData)
    {
      IFormatter formatter = new BinaryFormatter();
      using (MemoryStream mem = new MemoryStream(serializedObjectData))
      {
        // The cast throws InvalidCastException when the root object in the data does not implement
        // IScriptObject.
        return (IScriptObject)formatter.Deserialize(mem);
      }
    }


    /// <summary>
    /// Sets the object at the specified index.  
    /// </summary>
    /// <param name="index">The index of the item to be set.</param>
    /// <param name="value">The value to set the object too.</param>
    /// <returns>The ScriptObjectInvokeResult to enum and value.</returns>
    public virtual ScriptObjectInvokeResult SetIndexer(int index, IScriptObject value)
    {
      return ScriptObject.SetIndexer(this, index, value);
    }


    /// <summary>
    /// Sets the object at the specified index.  
    /// </summary>
    /// <param name="index">The index of the item to be set.</param>
    /// <param name="value">The value to set the object too.</param>
    /// <returns>The ScriptObjectInvokeResult to enum and value.</returns>
    public static ScriptObjectInvokeResult SetIndexer(IScriptObject o, int index, IScriptObject value)
    {
      // Same default-member lookup as GetIndexer; the indexer setter must then pass the same
      // checks as SetProperty.
      string defaultMemberName = getDefaultMemberName(o.GetType());

      if (defaultMemberName == null)
        throw new Exception("The attempt to set index " + index + " in type " + o.GetType().Name + " failed because the type does not contain an indexer.");

      return ScriptObject.SetProperty(o, defaultMemberName, value, new object[1] { index });
    }


    private static string getDefaultMemberName(Type t)
    {
      // inherit is true, so an indexer declared on a base class still supplies the name. The first
      // attribute found is used.
      object[] attrs = t.GetCustomAttributes(typeof(DefaultMemberAttribute), true);
      if (attrs.Length == 0)
        return null;
      return ((DefaultMemberAttribute)attrs[0]).MemberName;
    }


    /// <summary>
    /// Sets the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public virtual ScriptObjectInvokeResult SetProperty(string propertyName, IScriptObject value)
    {
      return this.SetProperty(propertyName, value, null);
    }


    /// <summary>
    /// Sets the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public virtual ScriptObjectInvokeResult SetProperty(string propertyName, IScriptObject value, object[] index)
    {
      return ScriptObject.SetProperty(this, propertyName, value, index);
    }


    /// <summary>
    /// Sets the named property, the property is flagged with the Script Object Property attribute,
    /// and it contains only 'implementations of' the IScriptObject type.  If the property is not
    /// decorated with the Script Object Property attribute an exception is thrown. If the property
    /// does not implement IScriptObject an exception is thrown. 
    /// </summary>
    /// <param name="o">The object implementing IScriptObject that will have the property unpacked.</param>
    /// <param name="PropertyName"></param>
    /// <returns></returns>
    public static ScriptObjectInvokeResult SetProperty(IScriptObject o, string propertyName, IScriptObject value, object[] index)
    {
      // Same lookup as GetProperty: DeclaredOnly per level from the runtime type up to, but not
      // including, MarshalByRefObject, ignoring case.
      PropertyInfo info = null;

      /// search the type and its base types
      for (Type t = o.GetType(); (info == null) && (t != null) && (t != typeof(MarshalByRefObject)); info = t.GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public), t = t.BaseType) { }

      if (info == null)
      {
        return ScriptObjectInvokeResult.UndefinedMember;
      }
      else
      {
        // Checks mirror GetProperty with writability first. value is not compared with the
        // property type here; SetValue throws ArgumentException if it does not fit.
        if (!info.CanWrite)
        {
          return ScriptObjectInvokeResult.IsReadOnly;
        }

        if (!typeof(IScriptObject).IsAssignableFrom(info.PropertyType))
        {
          return ScriptObjectInvokeResult.InvalidType;
        }

        if (info.GetCustomAttributes(typeof(ScriptObjectPropertyAttribute), false).Length == 0)
        {
          return ScriptObjectInvokeResult.MissingScriptPropertyAttribute;
        }

        info.SetValue(o, value, index);
        return ScriptObjectInvokeResult.Success;
      }
    }


    /// <summary>
    /// Retrieves the methodinfo associated with the specified method name.  Overload methods are not supported by
    /// this type and will return null if not indentifiable via best practice.   
    /// </summary>
    /// <param name="methodName"></param>
    /// <returns></returns>
    public static MethodInfo GetMethodInfo(Type type, string methodName, BindingFlags bindingAttr, object[] argsArray)
    {
      // Type.GetTypeArray below cannot describe a null argument, so the first null found switches
      // to a manual scan, and the method returns from inside this loop. argsArray itself must not
      // be null; pass an empty array for no arguments, which never enters this branch.
      for (int x = 0; x < argsArray.Length; x++)
      {
        if (argsArray[x] == null)
        {
          MethodInfo returnValue = null;

          MethodInfo[] minfo = type.GetMethods(bindingAttr);

          // A candidate must share the name, ignoring case, and the argument count. A null
          // argument fits any parameter type. A non-null argument fits only its exact runtime
          // type, or a parameter declared exactly as ScriptObject or IScriptObject that accepts
          // the instance; a parameter typed as any other base class does not fit.
          foreach (MethodInfo m in minfo)
          {
            if (m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
            {
              ParameterInfo[] paraminfo = m.GetParameters();

              if (paraminfo.Length == argsArray.Length)
              {
                for (int y = 0; y < argsArray.Length; y++)
                {
                  if (argsArray[y] != null && paraminfo[y].ParameterType != argsArray[y].GetType())
                  {
                    if ((paraminfo[y].ParameterType == typeof(ScriptObject) ||
                        paraminfo[y].ParameterType == typeof(IScriptObject)) &&
                       paraminfo[y].ParameterType.IsInstanceOfType(argsArray[y]))
                    {
                      # region Note
                      // note: Since interface types can support multiple inheritance their are cases where we will not be
                      // able to determine which method to use if their are two that are assigned. The end result will be that no
                      // method will be returned, and the caller will likekly throw an exception to the user that their binding will
                      // not work.  If one wants the preferred implementation the type would better be defined as a ScriptObject
                      // instead of IScriptObject, or users can choose to side step the language restircitons by passing a strong
                      // type vrs an interface type from script to .NET.
                      #endregion Note
                    }
                    else
                    {
                      break;
                    }
                  }

                  // Reached only when no position broke out, so m fits every argument. A second
                  // fitting method makes the call ambiguous and null is returned. Example: with
                  // args {null, a ScriptString}, Foo(ScriptNumber, ScriptString) and
                  // Foo(IScriptObject, ScriptString) both fit, so neither is chosen.
                  if (y == argsArray.Length - 1)
                  {
                    if (returnValue == null)
                    {
                      returnValue = m;
                    }
                    else
                    {
                      return null;
                    }
                  }
                }
              }
            }
          }

          if (returnValue != null)
          {
            return returnValue;
          }
          else
          {
            return null;
          }
        }
      }

      /// we have confirmed that each method no contain any null arguments, therefore we can invoke the
      /// type-safe method resolution feature in the Reflection API to lookup the correct API.
      Type[] typeArray = Type.GetTypeArray(argsArray);

      // With no nulls, the default binder picks among overloads using the runtime argument types
      // and returns null when none fits.
      return type.GetMethod(methodName, bindingAttr, null, typeArray, null);
    }


    private static Type[] getTypeArray(object[] args)
    {
      if (args == null)
      {
        throw new ArgumentNullException("args");
      }

      Type[] typeArray = new Type[args.Length];

      for (int i = 0; i < typeArray.Length; i++)
      {
        if (args[i] == null)
        {
          throw new ArgumentNullException();
        }
        typeArray[i] = args[i].GetType();
      }

      return typeArray;
    }


    /// <summary>
    /// Allows one to create new Script Object instance (strong type) based on the
    /// passed primitive datatype. This method is useful when converting system
    /// scope arrays to script arrays, commonly required by the IScriptToDotNetBridge
    /// interface. 
    /// </summary>
    /// <param name="value">A primitive value type (string, double, int, bool, DateTime, byte[].</param>
    /// <returns>A an IScriptObject representing a strong type. Returns null if the type was a primitive .NET type not supported
    /// by the scripting environment.</returns>
    public static IScriptObject FromPrimitiveType(object value)
    {
      // value must not be null, because value.GetType() is called right after the string test. The
      // tests run in this order and the first match wins.
      if (value is string)
        return new ScriptString((string)value);

      // Every numeric type becomes a double. Integers beyond 2^53 lose precision: the long
      // 9007199254740993 becomes 9007199254740992. Types outside IsNumericDataType, such as char
      // or an enum, fall through to the exception.
      if (IsNumericDataType(value.GetType()))
        return new ScriptNumber(Convert.ToDouble(value));

      if (value is bool)
        return new ScriptBoolean((bool)value);

      if (value is DateTime)
        return new ScriptDateTime((DateTime)value);

      if (value is TimeSpan)
        return new ScriptTimeSpan((TimeSpan)value);

      // The array is handed over as is; it is not copied here.
      if (value is byte[])
        return new ScriptByteArray((byte[])value);

      // IsPrimitiveType accepts exactly the same set of types, so testing it first avoids this
      // exception.
      throw new ArgumentException("The value is not of a known primitive script object type.", "value");
    }


    /// <summary>
    /// Indicates of the passed value (.NET System type) is a primitive Script Object data type.
    /// </summary>
    /// <param name="value">Value to determin of is a primitive type.</param>
    /// <returns>A boolean indicating if the value is a primitive type.</returns>
    public static bool IsPrimitiveType(object value)
    {
      // Keep this list in step with FromPrimitiveType. value must not be null.
      if (value is string)
        return true;

      if (IsNumericDataType(value.GetType()))
        return true;

      if (value is bool)
        return true;

      if (value is DateTime)
        return true;

      if (value is TimeSpan)
        return true;

      if (value is byte[])
        return true;

      return false;
    }


    /// <summary>
    /// Indicates of the type is a .NET numeric type: int, double, float, short, double, uint, ulong, byte, sbyte.
    /// </summary>
    /// <param name="valueType">The type to check.</param>
    /// <returns>Boolean indicating if the type is numeric.</returns>
    protected static bool IsNumericDataType(Type type)
    {
      // Exact type equality, so enums, char, nullable numbers and IntPtr do not count as numeric.
      if (
        type == typeof(decimal) ||
        type == typeof(float) ||
        type == typeof(double) ||
        type == typeof(short) ||
        type == typeof(int) ||
        type == typeof(long) ||
        type == typeof(ushort) ||
        type == typeof(uint) ||
        type == typeof(ulong) ||
        type == typeof(byte) ||
        type == typeof(sbyte)
        )
      {
        return true;
      }

      return false;
    }

    public static bool IsScriptObject(object o)
    {
      return (o is IScriptObject);
    }


    public static bool IsScriptObject(Type t)
    {
      return typeof(IScriptObject).IsAssignableFrom(t);
    }


    public static bool IsScriptArray(IScriptObject o)
    {
      return (o is IScriptArray);
    }


    public static bool IsScriptArray(Type t)
    {
      return typeof(IScriptArray).IsAssignableFrom(t);
    }


    public virtual string ToDisplayString(ScriptObjectPropertyAttribute attribute)
    {
      return  ScriptObject.ToDisplayString(this, attribute);
    }


    public static string ToDisplayString(IScriptObject o, ScriptObjectPropertyAttribute attribute)
    {
      // attribute is read only to name the value in the error message. A null primitive string is
      // an error, not an empty display.
      string primitive = o.ToPrimitiveString();

      if (primitive == null)
      {
        throw new InvalidOperationException("IScriptObject.ToDisplayString() can not convert '" + attribute.ParameterName + "' to a display string since the value is null.");
      }

      return primitive;
    }


    public virtual bool ToPrimitiveBoolean()
    {
      // Default for types with no Boolean form; types that have one override it. The message
      // starts with the short name from TypeName.
      throw new Exception(this.TypeName + " can not be converted to a Boolean datatype.");
    }


    /// <summary>
    /// Converts the Script Object to a primitive .NET types: double.  Every Script Object type must define a method
    /// to convert the underlying Script Object to a primitive data type. 
    /// </summary>
    /// <returns></returns>
    public virtual double ToPrimitiveDouble()
    {
      // Default for types with no numeric form; ToPrimitiveInt32 below follows the same rule.
      throw new Exception(this.TypeName + " can not be converted to a Number datatype.");
    }


    /// <summary>
    /// Converts the Script Object to a primitive .NET types: int.  Every Script Object type must define a method
    /// to convert the underlying Script Object to a primitive data type. 
    /// </summary>
    /// <returns></returns>
    public virtual Int32 ToPrimitiveInt32()
    {
      throw new Exception(this.TypeName + " can not be converted to a Number datatype.");
    }


    /// <summary> 
    /// Converts the Script Object to a primitive .NET types: string.  Every Script Object type must define a method
    /// to convert the underlying Script Object to a primitive data type.  This method will cast to the most
    /// logical type.  The ToPrimitiveObject must always return a valid .NET datatype that matches on of the
    /// data types support by this interface. 
    /// </summary>
    /// <returns></returns>
    public virtual object ToPrimitiveObject()
    {
      // Default for types with no primitive form; an override must return one of the types
      // FromPrimitiveType accepts.
      throw new Exception(this.TypeName + " can not be converted to a primitive .net datatype.");
    }


    /// <summary>
    /// Converts the Script Object to a primitive .NET types: string.  Every Script Object type must define a method
    /// to convert the underlying Script Object to a primitive data type. 
    /// </summary>
    /// <returns></returns>
    public virtual string ToPrimitiveString()
    {
      // Unlike the other conversions this one does not throw by default. ToDisplayString rejects a
      // null result from here.
      return ToString();
    }


    /// <summary>
    /// Gets the script object type name. This method will trim the first six characters, Script,
    /// from the inner type name.
    ///</summary>
    public string TypeName
    {
      get
      {
        // Uses the runtime type, so a subclass reports its own short name.
        return ScriptObject.GetShortTypeName(this.GetType().Name);
      }
    }


    public static string GetShortTypeName(Type t)
    {
      return ScriptObject.GetShortTypeName(t.Name);
    }


    public static string GetShortTypeName(string typeName)
    {
      // The special case is tested before the prefix rule, which would otherwise give
      // "ArrayMarshalByValue". The prefix test is case-sensitive: "ScriptNumber" gives "Number",
      // "scriptNumber" stays as it is, and "Script" alone gives an empty string.
      if (typeName == "ScriptArrayMarshalByValue")
      {
        return "Array";
      }
      else if (typeName.StartsWith("Script"))
      {
        return typeName.Substring(6);
      }

      return typeName;
    }


    /// <summary>
    /// Gets all Script Object types defined by the scripting assembly.
    /// </summary>
    /// <param name="includeObsolete">Indicates if obsolete class types should be included.</param>
    /// <param name="includeHidden">Indicates if hidden class types types should be included.</param>
    /// <returns></returns>
    public static Type[] GetScriptObjectTypes(bool includeObsolete, bool includeHidden)
    {
      Type baseType = typeof(IScriptObject);
      // Only the assembly that defines IScriptObject is scanned; types in other assemblies are
      // never returned.
      Assembly scriptAssembly = baseType.Assembly; /// we know the base object is defined in the scripting assemblly.
      Type[] allTypes = null;

      try
      {
        // GetTypes can throw when a type in the assembly fails to load; the whole call then fails,
        // with the original as the inner exception.
        allTypes = scriptAssembly.GetTypes();
      }
      catch (Exception ex)
      {
        throw new Exception("Failed to retrieve a list of Script Object types.", ex);
      }

      List<Type> returnValue = new List<Type>();

      if (allTypes != null)
      {
        foreach (Type t in allTypes)
        {
          // IsAbstract also holds for interfaces, so IScriptObject and other interfaces are
          // excluded together with abstract classes such as ScriptObject.
          if (isTypeImplementationOf(t, baseType) && !t.IsAbstract)
          {
            if (!includeObsolete)
            {
              /// check for the obsolete attribute flag in the type
              ObsoleteAttribute[] oAttributes = (ObsoleteAttribute[])t.GetCustomAttributes(typeof(ObsoleteAttribute), true);
              // Only types marked obsolete as an error are dropped; types with an obsolete warning
              // stay in the list even when includeObsolete is false.
              if ((oAttributes.Length > 0) && (oAttributes[0].IsError))
              {
                continue;
              }
            }

            if (!includeHidden)
            {
              ScriptObjectClassAttribute[] coAttributes = (ScriptObjectClassAttribute[])t.GetCustomAttributes(typeof(ScriptObjectClassAttribute), true);
              // Hide is read from the first ScriptObjectClassAttribute only.
              if ((coAttributes.Length > 0) && (coAttributes[0].Hide))
              {
                continue;
              }
            }

            returnValue.Add(t);
          }
        }
      }

      return returnValue.ToArray();
    }


    /// <summary>
    /// Determines whether a particular type or any of its base types implement a given interface.
    /// This method is commonly desired by developers, but oddly the .NET framewirk (2.0) does not support
    /// out of the box. 
    /// </summary>
    /// <param name="theType">The Type to examine.</param>
    /// <param name="interfaceType">The interface that is being searched for.</param>
    /// <returns>true is theType implements ifaceType; otherwise, false.</returns>
    private static bool isTypeImplementationOf(Type theType, Type interfaceType)
    {
      // An interface's own GetInterfaces does not list itself, so passing IScriptObject as theType
      // returns false. GetInterfaces already includes interfaces inherited through base types and
      // other interfaces, so a match is normally found on the first level.
      if (!interfaceType.IsInterface)
      {
        throw new ArgumentException("ifaceType must be an interface type.");
      }
      for (Type inspectType = theType; inspectType != null; inspectType = inspectType.BaseType)
      {
        // Note: if the types were from two different appdomains, it would not work very well.
        // inspectType is the type we are looking through in the while loop
        // we then get the list of interfaces that the current type implements
        Type[] typeInterfaces = inspectType.GetInterfaces();
        if (typeInterfaces != null)
        {
          // Loop through each implemented interface
          for (int i = 0; i < typeInterfaces.Length; i++)
          {

            // If the interface type is the one passed in, then the interface is implemented
            // of it is not null, then we recursively call isTypeImplementInterface on the
            // interface type
            // We recursively call isTypeImplementInterface here because it is possible that
            // for the
            // type there may be two interfaces IDesirable and Destroyable with the
            // Destroyable
            // inheriting from IDesirable.
            //
            // example:
            // if we are searching for IDesirable we would not match on the
            // NukeSomebodyRight interface.
            // so we break the interface down, checking the base class interface to see if it
            // matches - hence the recursive call.
            //
            // HOWEVER, we do not have to do this with System.Type and its types. Because the
            // System.Type
            // is from the Reflection API, the reflection API will return all the interfaces
            // that the
            // type support - including the inherited interfaces that the type support.
            if (typeInterfaces[i] == interfaceType ||
                (typeInterfaces[i] != null && isTypeImplementationOf(typeInterfaces[i], interfaceType)))
            {
              return true;
            }
          }
        }
      }
      return false;
    }


    #region ISerializable Members


    public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      info.AddValue("o", this, this.GetType());
    }


    #endregion


  }
}
