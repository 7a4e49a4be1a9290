using System;
using System.Collections;

namespace Calteto.EvviRio.IO
{
  /// <summary>
  /// Strongly typed collection data description of IEvviRio in memory file representations
  /// </summary>
  public class CaltetoDataFields : DictionaryBase
  {
    /// <summary>
    /// String CaltetoDataField key accessor
    /// </summary>
    public CaltetoDataField this[string key]
    {
      get	{	return (CaltetoDataField) Dictionary[key];	}
      set	{	Dictionary[key] = value; 	}
    }
    
    /// <summary>
    /// Reference to the collection of keys of CaltetoDataField objects currently contained in the collection
    /// </summary>
    public ICollection Keys
    {
      get	{	return( Dictionary.Keys );	}
    }

    /// <summary>
    /// Collection of CaltetoDataField objects currently contained in the collection
    /// </summary>
    public ICollection Values
    {
      get	{	return( Dictionary.Values );	}
    }

    /// <summary>
    /// Adds an element with key mapping to the specified value to the IDictionary
    /// </summary>
    public void Add(string key, CaltetoDataField value)	
    {
      Dictionary.Add(key, value);
    }

    /// <summary>
    /// Determines whether the IDictionary contains a specific key
    /// </summary>
    public bool Contains(string key)	
    {
      return( Dictionary.Contains( key ) );
    }

    /// <summary>
    /// Removes the element with the specified key from the IDictionary
    /// </summary>
    public void Remove(string key)	
    {
      Dictionary.Remove( key );
    }	
        
    protected override void OnInsert(Object key, Object value)
    {
      if (key.GetType() != System.Type.GetType("System.String"))
        throw new ArgumentException("key must be of type String.", "key");
      else if (value.GetType() != System.Type.GetType("Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField"))
        throw new ArgumentException("value must be of type Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField", "value");
    }

    protected override void OnRemove(Object key, Object value)
    {
      if (key.GetType() != System.Type.GetType("System.String"))
        throw new ArgumentException("key must be of type String.", "key");
    }

    protected override void OnSet(Object key, Object oldValue, Object newValue)
    {
      if (key.GetType() != System.Type.GetType("System.String"))
        throw new ArgumentException("key must be of type String.", "key");
      else if (newValue.GetType() != System.Type.GetType("Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField"))
        throw new ArgumentException("newValue must be of type Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField", "newValue");
    }

    protected override void OnValidate(Object key, Object value)
    {
      if (key.GetType() != System.Type.GetType("System.String"))
        throw new ArgumentException("key must be of type String.", "key");
      else if (value.GetType() != System.Type.GetType("Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField"))
        throw new ArgumentException("value must be of type Calteto.EvviRio.IO.CaltetoDataFields+CaltetoDataField", "value");
    }

    /// <summary>
    /// Describes the properties of an IEvviRio field
    /// </summary>
    public struct CaltetoDataField
    {
      /// <summary>
      /// .Net DataType equivolent of the field
      /// </summary>
      public readonly Type FieldType;
      
      /// <summary>
      /// String representation of the name of the field
      /// </summary>
      public readonly string FieldName;
      
      /// <summary>
      /// Field length within the in memory structure
      /// </summary>
      public readonly int FieldLength;
      
      /// <summary>
      /// Display length of the field
      /// </summary>
      public readonly int FieldDisplayLength;
      
      /// <summary>
      /// Ordinal position of the field within the in memory structure
      /// </summary>
      public readonly byte FieldPosition;

      public readonly Object _Min;
      public readonly Object _Max;

      internal CaltetoDataField(Type FieldType, string FieldName, int FieldLength, int FieldDisplayLength, byte FieldPosition)
      {
        this.FieldDisplayLength=FieldDisplayLength;
        this.FieldLength=FieldLength;
        this.FieldName=FieldName;
        this.FieldType=FieldType;
        this.FieldPosition=FieldPosition;

        if ( FieldType == System.Type.GetType("System.Int16") )
        {
          _Min=Int16.MinValue;
          _Max=Int16.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.Int32") )
        {
          _Min=Int32.MinValue;
          _Max=Int32.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.UInt16") )
        {
          _Min=UInt16.MinValue;
          _Max=UInt16.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.UInt32") )
        {
          _Min=UInt32.MinValue;
          _Max=UInt32.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.Double") )
        {
          _Min=Double.MinValue;
          _Max=Double.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.Single") )
        {
          _Min=Single.MinValue;
          _Max=Single.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.Byte") )
        {
          _Min=Byte.MinValue;
          _Max=Byte.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.SByte") )
        {
          _Min=SByte.MinValue;
          _Max=SByte.MaxValue;
        }
        else if ( FieldType == System.Type.GetType("System.Decimal") )
        {
          _Min=Decimal.MinValue;
          _Max=Decimal.MaxValue;
        }
        else // just a length restricted string
        {
          _Min=null;
          _Max=null;
        }
      }
    }
  }
}
