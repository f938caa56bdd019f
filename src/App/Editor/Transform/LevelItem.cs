/*
 * Renders one row of the level list: the level number, a description, a checkbox shown for
 * non-empty levels, and a start button. Pressing the button runs the supplied callback, then asks
 * the boot manager to play the level by its number as text. GetLevelDescription supplies the text.
 * Regular and extra levels get a key from StringUtils.createLevelKey. Any higher level reads its
 * own level file instead.
 */
using ni.ui.controls;
using ni.serialization;
using ni.game.based.text;
using ni.core;
using ni.utils.str;

namespace App.Editor.Transform
{
    public class LevelItem : MultilineItemControl
    {
        private TextObjectTMP myLevelNumber;
        private TextObjectTMP myDescription;

        private ButtonControl myStartLevelButton;

        private CheckboxControl myIsEmptyCheckBox;

        /// <summary>
        /// Hides the base TYPE with this item's own type string, which ItemName returns.
        /// </summary>
        private new readonly Str TYPE = Str.create( "sys.run.level.item" );

        protected override Str ItemName
        {
            get { return TYPE; }
        }

        #region events
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // The base item's myItem is used as the start button. Its listener is attached later,
            // in SetLevel.
            this.myStartLevelButton = this.myItem as ButtonControl;

            this.myLevelNumber = this.findChildByNameAndTypeDeep<TextObjectTMP>( "levelNumber" );
            this.myDescription = this.findChildByNameAndTypeDeep<TextObjectTMP>( "description" );
            this.myIsEmptyCheckBox = this.findChildByNameAndTypeDeep<CheckboxControl>( "checkBox" );

            // The checkbox is display-only: its hover collider is cleared and it stays checked,
            // and SetLevel only toggles whether it is visible.
            this.myIsEmptyCheckBox.clearHoverCollider();
            this.myIsEmptyCheckBox.setChecked( true );
        }
        #endregion events
        #region methods
        public void SetLevel( int level, global::App.Processing.ActionHandler k )
        {
            // The callback runs before playLevel, which lets the list window hide itself before
            // the level starts.
            this.myStartLevelButton.setListener( delegate
            {
                k.Invoke();
                global::App.GameContext.GetBootManager().playLevel( level.ToString() );
            } );

            this.myLevelNumber.setText( level.ToString() );
            GetLevelDescription(level, out var desc, out var isEmpty);
            this.myDescription.setText( desc );
            this.myIsEmptyCheckBox.setActive( !isEmpty );
        }

        private static void GetLevelDescription( int level, out string desc, out bool isEmpty )
        {
            var levelsNumber = global::App.ConfigConstants.LevelsNumber();
            var extraLevelsNumber = global::App.ConfigConstants.ExtraLevelsNumber();
            // Levels up to regular plus extra count as filled without reading any file. With 30
            // regular and 5 extra levels, level 35 gets a key and level 36 reads its file.
            if( level <= levelsNumber + extraLevelsNumber )
            {
                desc = StringUtils.createLevelKey( level );
                isEmpty = false;
                return;
            }

            // From here the level starts out empty. It becomes non-empty at the first hit: either
            // a non-empty sysLevelDescription or a layer holding at least one object.
            isEmpty = true;

            var js = JsonSerializer.createFromCommonTextFile( BaseBootManager.getFilePathForLevel( level.ToString() ) );
            desc = js.getString( "sysLevelDescription" );
            if( !string.IsNullOrEmpty( desc ) )
            {
                isEmpty = false;
                return;
            }

            // If no description is found and no layer has objects, desc keeps the empty or null
            // value read above and isEmpty stays true.
            var layerDescs = js.getJsonSerializerArray( "layers" );
            if( layerDescs != null )
            {
                for( int i = 0; i < layerDescs.size(); i++ )
                {
                    var layerDesc = layerDescs.getItem( i );
                    var objectDescs = layerDesc.getJsonSerializerArray( "objects" );
                    // A layer without an "objects" array reads as null here and counts as having
                    // no objects.
                    if( objectDescs != null && objectDescs.size() > 0 )
                    {
                        isEmpty = false;
                        return;
                    }
                }
            }
        }
        #endregion methods
    }
}
