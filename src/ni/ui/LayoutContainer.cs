/*
 * Builds a container that frames one content object between two fixed-size spacer containers. The
 * left-top spacer is pinned to the container's corner, the content is placed relative to that
 * spacer, and the right-bottom spacer is placed relative to the content. Creation must therefore
 * run in the order left-top spacer, content, right-bottom spacer, since each layout refers to the
 * object created before it. The content is loaded from a named JSON template as the given type
 * (MeshAnimator by default), or is an empty container when no template is found. The file also
 * holds a per-type popup instance that is created once, parked and hidden.
 */
using System;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;

namespace ni.ui {
    /* Container has height, 
     * left, top, right, bottom Layouts to its alignment
     * LeftX,LeftY, RightX,RightY offsets for contents
     * all offsets have type of BaseObject, so it can contains numbers(meters, percents) as objects
     * bind the content-BaseObject to HeightCalcVar */

    public abstract class LayoutContainerClass : LayoutContainer {
        /**
         * Will create LayoutContainer object with vertical and horizontal alignments
         * containing left-top and right-bottom offset objects with additional space around its content
         */
        public new static LayoutContainer build(string objectName, Vector2 LTOffset = default,
            Vector2 RBOffset = default,
            Str itemName = null, Type itemType = null) {
            LayoutContainer container = startObjectCreation<LayoutContainer>();

            // construct runs the three creation steps in the required order and then finishes
            // creation.
            construct(container, objectName, LTOffset, RBOffset, itemName, itemType);

            return container;
        }

        /* Build of LayoutContainer
         * @param {String} objectName - name of LayoutContainer
         * @param {Vector2} LtOffset - offsets from left and top positions
         * @param {Vector2} RBOffset - offsets from right and bottom positions
         * @param {Str} itemName - full file name on object which should be in container
         */

        private static void construct(LayoutContainer container, string objectName,
            Vector2 LTOffset,
            Vector2 RBOffset, Str itemName, Type itemType) {
            // Sets the name before the children are created.
            container.name = objectName;

            // Must come first: the content layout refers to this spacer.
            container.createLTOffsetContainer(LTOffset.x, LTOffset.y);
            container.createContentContainer(itemName, itemType);
            container.createRBOffsetContainer(RBOffset.x, RBOffset.y);

            container.onObjectCreated();
        }
    }

    /* class LayoutContainer
     * is container for a content object
     * surrounded by left-top and right-bottom offset containers */

    public class LayoutContainer : NIContainer {
        /// <summary>
        /// The offsets are kept so that serialize can write them and deserialization can rebuild
        /// the spacers.
        /// </summary>
        private float myLeftXOffset;

        private float myTopYOffset;
        private float myRightXOffset;
        private float myBotYOffset;



        private Str myItemName;
        /// <summary>
        /// Never null once createContentContainer has run, because a null type falls back to
        /// MeshAnimator.
        /// </summary>
        private Type myItemClass;

        //additional containers
        private NIContainer myLTOffsetContainer;

        private BaseObject myContent;

        private NIContainer myRBOffsetContainer;

        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);

            base.serialize(serializer);
            serializer.add("leftXOffset", myLeftXOffset);
            serializer.add("topYOffset", myTopYOffset);
            serializer.add("rightXOffset", myRightXOffset);
            serializer.add("botYOffset", myBotYOffset);
            serializer.add("item", myItemName);
            serializer.add("itemClass", myItemClass.ToString());
        }

        protected override void _unSerializeImpl(JsonSerializer serializer) {
        
            base._unSerializeImpl(serializer);
            myItemName = serializer.getStr("item");
            // If the type cannot be resolved, createContentContainer receives null and falls back
            // to MeshAnimator.
            myItemClass = Type.GetType(serializer.getString("itemClass"));
            myLeftXOffset = serializer.getFloat("leftXOffset");
            myTopYOffset = serializer.getFloat("topYOffset");
            myRightXOffset = serializer.getFloat("rightXOffset");
            myBotYOffset = serializer.getFloat("botYOffset");

            // Rebuilds the spacers and the content in the same order as construct.
            createLTOffsetContainer(myLeftXOffset, myTopYOffset);
            createContentContainer(myItemName, myItemClass);
            createRBOffsetContainer(myRightXOffset, myBotYOffset);
        }


    /// <summary>
    /// Equal minimum and maximum sizes keep the spacer at exactly the given width and height.
    /// </summary>
    public void createLTOffsetContainer(float width, float height) {
            myLeftXOffset = width;
            myTopYOffset = height;
            myLTOffsetContainer = NIContainerClass.build("LTOffsetContainer", width, height);
            myLTOffsetContainer.setMinMaxSize(width, height, width, height);
            addChild(myLTOffsetContainer);
            addLayout(new LeftTopLayout(myLTOffsetContainer, this, Anchor.LEFT_TOP));
        }

        public void createRBOffsetContainer(float width, float height) {
            myRightXOffset = width;
            myBotYOffset = height;
            myRBOffsetContainer = NIContainerClass.build("RBOffsetContainer", width, height);
            myRBOffsetContainer.setMinMaxSize(width, height, width, height);
            addChild(myRBOffsetContainer);
            // Anchored to myContent, so createContentContainer must already have run.
            addLayout(new RightBottomLayout(myRBOffsetContainer, myContent, Anchor.LEFT_TOP));
        }

        /// <summary>
        /// Content is built only when the name is non-empty and the registry returns its JSON. In
        /// that case it is created as the given type, named "content", filled from that JSON, and
        /// then finished.
        /// </summary>
        public void createContentContainer(Str itemName, Type itemClass) {
            myItemName = itemName;
            myItemClass = itemClass ?? typeof(MeshAnimator);
            if (!Str.isNullOrEmpty(itemName)) {
                JsonSerializer serializer = AnimatorRegistry.getJson(itemName);
                if (serializer != null) {
                    if (itemClass == null) {
                        itemClass = typeof(MeshAnimator);
                    }

                    myContent = startObjectCreation<BaseObject>(itemClass);
                    myContent.setName(Str.create("content"));
                    myContent.unSerialize(serializer);
                    myContent.onObjectCreated();
                }
            }

            // With no name, or no JSON for it, the content is an empty zero-size container, so the
            // right-bottom spacer still has something to anchor to.
            if (myContent == null) {
                myContent = NIContainerClass.build("content", 0, 0);
            }

            addChild(myContent);
            // Places the content relative to the left-top spacer, so the spacer must exist by now.
            addLayout(new RightBottomLayout(myContent, myLTOffsetContainer, Anchor.LEFT_TOP));
        }

        public BaseObject getContent() {
            return myContent;
        }

        /// <summary>
        /// Destroys every child of the current content object and then adds the new object inside
        /// it; the content object itself stays, so its layouts remain valid.
        /// </summary>
        public void setContent(BaseObject content) {
            myContent.forEachChildren<BaseObject>(child => {
                child.destroy();
                return true;
            });

            myContent.addChild(content);
        }
    }

    /* Popup of level specification
       By tapping on level button on node - type of this popup is appearing*/

    public abstract class LevelInfoPopupClass<T> : LevelInfoPopup where T : LevelInfoPopup {
        /// <summary>
        /// Because the field is static in a generic class, each popup type T has its own instance.
        /// </summary>
        private static T windowInstance;

        /**
         * Will return an instance of current level info popup or create it if it doesn't exist
         */
        public static T getInstance() {
            // The first call builds the popup, parks it with WindowManager and hides it at once;
            // later calls return the same object.
            if (windowInstance == null) {
                windowInstance = build();
                WindowManager.park(windowInstance);
                windowInstance.hideNow();
            }

            return windowInstance;
        }

        private static T build() {
            // Every popup type is created from the same "infopopup" template, cast to T.
            var levelInfoPopup = AnimatorRegistry.createFromJson<T>(Str.create("infopopup"));

            construct(levelInfoPopup);

            return levelInfoPopup;
        }

        private static void construct(T levelInfoPopup) {
            levelInfoPopup.name = "LevelInfoPopup";
        }
    }
}
