/*
 * Manuscript expressions that control audio by a stored sound or music name: playSound,
 * removeSound and playMusic. Each keeps its settings in fields that unSerialize fills, clone
 * copies and serialize writes back. Its execute passes them to GameContext.audioManager and
 * returns true in the same call.
 */
using ni.manuscript;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using App;

namespace ni.manuscript.expressions.functions
{	
	public class PlaySoundExpression : BaseExpression
	{
		Str myName;
        bool myLoop;
        /// <summary>
        /// Defaults to true; serialize writes the key only when it is false, which matches that
        /// default.
        /// </summary>
        bool myIsPausable;

        public PlaySoundExpression()
			:base("playSound")
		{			
		}
		
		public override IManuscriptExpression create()
		{
			return new PlaySoundExpression();
		}
		
		public override IManuscriptExpression clone()
		{
			PlaySoundExpression e = (PlaySoundExpression)base.clone();
			
			e.myName = myName;
            e.myLoop = myLoop;
            e.myIsPausable = myIsPausable;

			return e;
		}
		
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			
			serializer.add("name", myName);
            // loop is written only when true, because unSerialize reads a missing key as false.
            if (myLoop)
            {
                serializer.add("loop", myLoop);
            }
            if (!myIsPausable)
            {
                serializer.add("isPausable", myIsPausable);
            }
		}

        public override void unSerialize(JsonSerializer serializer)
		{
			myName = serializer.getStr("name");
            myLoop = serializer.getBool("loop", false);
            myIsPausable = serializer.getBool("isPausable", true);
			base.unSerialize(serializer);
		}
		
		public override bool execute(Manuscript script, float deltaTime)
		{
            // Pausable sounds go through PlaySound. The others are queued through QueueSound, each
            // call with its own fixed arguments.
            if (myIsPausable)
            {
                GameContext.audioManager.PlaySound(myName, myLoop, 3);
            }
            else
            {
                GameContext.audioManager.QueueSound(myName, myLoop, 8, false);
            }
			return true;
		}
	}

    public class RemoveSoundExpression : BaseExpression
    {
        Str myName;

        public RemoveSoundExpression()
            : base("removeSound")
        {
        }

        public override IManuscriptExpression create()
        {
            return new RemoveSoundExpression();
        }

        public override IManuscriptExpression clone()
        {
            RemoveSoundExpression e = (RemoveSoundExpression)base.clone();

            e.myName = myName;

            return e;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("name", myName);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myName = serializer.getStr("name");
            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            GameContext.audioManager.StopSound(myName);
            return true;
        }
    }

    public class PlayMusicExpression : BaseExpression
    {
        Str myName;
        /// <summary>
        /// Unlike PlaySoundExpression, music loops by default: a missing key reads as true, and
        /// only false is ever written.
        /// </summary>
        bool myLoop;

        public PlayMusicExpression()
            : base("playMusic")
        {
        }

        public override IManuscriptExpression create()
        {
            return new PlayMusicExpression();
        }

        public override IManuscriptExpression clone()
        {
            PlayMusicExpression e = (PlayMusicExpression)base.clone();

            e.myName = myName;
            e.myLoop = myLoop;

            return e;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("name", myName);
            if (!myLoop)
            {
                serializer.add("loop", myLoop);
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myName = serializer.getStr("name");
            myLoop = serializer.getBool("loop", true);
            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            GameContext.audioManager.PlayMusic(myName, myLoop);
            return true;
        }
    }
}
