/*
 * A script variable made of a name, a string value and an optional object value such as an entity
 * or a list. Executing it registers it with the running Manuscript through addVar. Other
 * expressions then look it up by name with getVar and convert the string with getValueAsFloat or
 * getValueAsBool.
 */
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions
{
   public class VarExpression : BaseExpression
   {
      string myName;
      string myValue;
      /// <summary>
      /// Holds non-text values set at runtime; serialize writes only the name and the string value.
      /// </summary>
      object myObjectValue;

      public VarExpression() : base("var") { }

      public override IManuscriptExpression create() { return new VarExpression(); }

      override public IManuscriptExpression clone()
      {
         VarExpression result = (VarExpression)base.clone();

         result.myName = myName;
         result.myValue = myValue;

         return result;
      }

      public string getName()
      {
         return myName;
      }

      override public void serialize( JsonSerializer serializer )
      {
         base.serialize( serializer );
         serializer.add( "name", myName );
         // An empty value is left out of the JSON and reads back as string.Empty.
         if(string.IsNullOrEmpty(myValue) == false)
         {
            serializer.add( "value", myValue );
         }
      }

      override public void unSerialize( JsonSerializer serializer )
      {
         myName = serializer.getString( "name", "<noname>" );
         myValue = serializer.getString( "value", string.Empty );
         base.unSerialize( serializer );
      }

      public float getValueAsFloat()
      {
         return NIMathUtils.ParseToFloat( myValue );
      }

      public object getValueAsObject()
      {
         return myObjectValue;
      }


      public bool getValueAsBool()
      {
         // Only the exact lowercase string "true" counts as true.
         return myValue == "true" ? true : false;
      }

      public void setValue( string value )
      {
         myValue = value;
      }

      public void setValue( float value )
      {
         myValue = value.ToString();
      }

      public void setValue( bool value )
      {
         if( value == true )
         {
            myValue = "true";
         } else
         {
            myValue = "false";
         }
      }

      public void setObjectValue( object value )
      {
         myObjectValue = value;
      }


      public string getValue()
      {
         return myValue;
      }

      override public bool execute( Manuscript script, float deltaTime )
      {
         // The stored value is first tried as the name of another variable. For example, if this
         // variable holds "a" and a variable "a" holds "5", this one takes "5" and a's object
         // value before it is registered. If no such variable exists, the text stays a literal.
         var varExp = script.getVar( myValue );
         if( varExp != null )
         {
            setValue( varExp.getValue() );
            setObjectValue( varExp.getValueAsObject() );
         }
         
         script.addVar( this );

         return true;
      }
   }
}
