/*
 * Sets the result to the largest current value among the watched sources; with no sources the
 * result is float.MinValue.
 */
namespace ni.ui.alignment
{
   public class MaxRuler: Ruler
   {
      public override void calculate()
      {
         float result = float.MinValue;
         for(int i = mySources.Count() - 1; i >= 0 ; i--)
         {
            float value = mySources.GetKey(i).getValue();
            if(result < value)
            {
               result = value;
            }
         }
         setResult(result);
      }
   }
}
