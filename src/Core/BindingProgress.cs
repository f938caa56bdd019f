/*
 * Tracks progress on one binding key chain (elapsed time and a done flag) and round-trips it
 * through JsonSerializer. Equality and hashing use only the key, so hashed collections keep at
 * most one progress per key.
 */
using ni.game.logic.features;
using ni.serialization;
using UnityEngine;

namespace Core
{
    public class BindingProgress : ISerializable
    {
        public FeatureBindKeyChain myBindingKey = null;
        public float myCurrentTime = 0f;
        public bool myDone = false;

        public BindingProgress(FeatureBindKeyChain key = null)
        {
            this.myBindingKey = key;
        }

        public void serialize( JsonSerializer serializer )
        {
            myBindingKey.serialize( serializer, "key" );
            serializer.addIfTrue( "done", myDone );
            // The time is written only while unfinished; on load, a missing "currentTime" reads as
            // 0 and a missing "done" as false.
            if(!myDone)
                serializer.add( "currentTime", myCurrentTime );
        }

        public void unSerialize( JsonSerializer prefs)
        {
            // A fresh key chain is built before reading, so any key given to the constructor is
            // replaced.
            myBindingKey = new FeatureBindKeyChain();
            myBindingKey.unSerialize(prefs, "key" );
            myDone = prefs.getBool( "done", false );
            myCurrentTime = prefs.getFloat( "currentTime", 0f );
        }

        public override bool Equals( object other )
        {
            BindingProgress rhs = (BindingProgress)other;
            return myBindingKey.Equals( rhs.myBindingKey );
        }

        public override int GetHashCode()
        {
            if( myBindingKey == null )
            {
                Debug.LogError( myBindingKey == null );
            }
            return myBindingKey.GetHashCode();
        }
    }
}
