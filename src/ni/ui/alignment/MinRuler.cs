/*
 * Sets the result to the smallest current value among the watched sources; with no sources the
 * result is float.MaxValue.
 */
namespace ni.ui.alignment
{
   public class MinRuler : Ruler
   {
      public override void calculate()
      {
         float result = float.MaxValue;
         for(int i = mySources.Count() - 1; i >= 0 ; i--)
         {
            float value = mySources.GetKey(i).getValue();
            if(result > value)
            {
               result = value;
            }
         }
         setResult(result);
      }
   }
}
