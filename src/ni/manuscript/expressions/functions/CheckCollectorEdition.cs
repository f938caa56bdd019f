/*
 * A timed branch step that only waits in builds that are not the collector's edition. When
 * ConfigConstants reports a collector's edition, it completes at once. Otherwise it adds up
 * deltaTime until the timeout elapses, then jumps to the label held in the variable named by
 * "goto", or simply completes if no goto is set.
 */
using App;
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions.functions {
    public class CheckCollectorEdition : BinaryFunctionExpression {
        string myGoto;
        string myTimeout;

        /// <summary>
        /// Timeout in seconds, converted from the "timeout" field in milliseconds. For example,
        /// "1500" gives 1.5, which is reached after three ticks of 0.5.
        /// </summary>
        float myTimeoutFloat = 0f;
        float myCurrentTimeout = 0;

        public CheckCollectorEdition() : base( "checkCollectorEdition" ) { }

        public override IManuscriptExpression create() { return new CheckCollectorEdition(); }

        override public IManuscriptExpression clone()
        {
            CheckCollectorEdition result = (CheckCollectorEdition)base.clone();

            result.myGoto = myGoto;
            result.myTimeout = myTimeout;
            result.myTimeoutFloat = myTimeoutFloat;

            return result;
        }

        override public void serialize( JsonSerializer serializer )
        {
            base.serialize( serializer );
            if(string.IsNullOrEmpty(myGoto) == false)
            {
                serializer.add( "goto", myGoto );
            }
         
            if (string.IsNullOrEmpty(myTimeout) == false)
            {
                serializer.add("timeout", myTimeout);
            }
        }

        override public void unSerialize( JsonSerializer serializer )
        {
            myGoto = serializer.getString( "goto", "" );
            myTimeout = serializer.getString( "timeout", "" );

            if(string.IsNullOrEmpty(myTimeout) == true || myTimeout == "-1")
            {
                // An empty timeout or "-1" means zero, so the first tick in a non-collector build
                // already reaches the timeout.
                myTimeoutFloat = 0f;
            } else
            {
                myTimeoutFloat = NIMathUtils.ParseToFloat( myTimeout ) / 1000f;
            }

            base.unSerialize( serializer );
        }

        override public bool execute( Manuscript script, float deltaTime )
        {
            if ( ConfigConstants.CollectorsEdition())
            {
                return true;
            }

            myCurrentTimeout += deltaTime;

            if(myCurrentTimeout >= myTimeoutFloat)
            {
                if(string.IsNullOrEmpty(myGoto) == false)
                {
                    var varExp = script.getVar( myGoto );
                    // clear resets the elapsed time before the jump, so a later run of this step
                    // waits the full timeout again.
                    clear();
                    return script.gotoLabel( varExp.getValue() );
                } else
                {
                    clear();
                    return true;
                }
            }
            return false;
        }

        override public void clear()
        {
            base.clear();
            myCurrentTimeout = 0f;
        }
    }
}
