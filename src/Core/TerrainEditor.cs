/*
 * An editor mode for measuring lengths over the level. Open lays a clickable overlay over the
 * level, tinted half-transparent black. Each click on the overlay adds a PolyPoint with a marker
 * square and a length label, then starts a new line from that point. update keeps stretching that
 * line to the mouse and writes its length in px. Click and mouse positions are turned into
 * level-local coordinates by subtracting the level's position and dividing by
 * LevelObject.levelScale. Hide or ResetEditor destroys all of these objects.
 */
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using System.Collections.Generic;
using ni;
using App;

namespace Core
{
    public partial class TerrainEditor : IContextMenuHost
    {
        /// <summary>
        /// Holds the clicked points in order. The last entry is where the line following the mouse
        /// starts.
        /// </summary>
        private readonly List<PolyPoint>
            myPolyPoints = new List<PolyPoint>();

        private readonly List<MeshAnimator>
            myRubberSquares = new List<MeshAnimator>();

        /// <summary>
        /// Holds the finished segments only. The segment still following the mouse is in
        /// myCurrentLine.
        /// </summary>
        private readonly List<Line>
            myLines = new List<Line>();

        private readonly List<ni.game.based.text.TextObjectTMP>
            myTexts = new List<ni.game.based.text.TextObjectTMP>();

        /// <summary>
        /// Receives the clicks. It is a white pixel scaled 100 times with alpha 0, and its child
        /// supplies the visible tint.
        /// </summary>
        private MeshAnimator myFogObject;

        /// <summary>
        /// Decides which button Show puts into the context menu.
        /// </summary>
        private bool myOpened;

        /// <summary>
        /// The segment that follows the mouse. It is null before the first click and after a reset.
        /// </summary>
        private Line myCurrentLine;

        /// <summary>
        /// The label of the current segment. Earlier labels stay at the midpoints of their finished
        /// segments.
        /// </summary>
        private ni.game.based.text.TextObjectTMP myCurrentText;

        private static readonly Str
            strNormalFont = Str.create("editorNormalFont");

        public void Dismiss() { }

        /// <summary>
        /// The ruler is opened from the menu (EditorController.EditRuler), never for a selected
        /// object, so it offers nothing in an object's context menu.
        /// </summary>
        public bool CanOpenFor(BaseObject baseObject)
        {
            return false;
        }

        public void Open()
        {
            GameContext.eventRouter.registerListener<LevelObject.LevelScaleChangedEvent>(OnLevelScaleChanged);
            
            myOpened = true;
            myFogObject = AnimatorRegistry.createFromJson<MeshAnimator>(
                SystemStrings.strsyswhitepixel);

            MeshAnimator onlyRender = AnimatorRegistry.createFromJson<MeshAnimator>(
                SystemStrings.strsyswhitepixel);

            // The child is tinted black at half alpha, which gives the visible darkening, and sits
            // 60 units further along z.
            onlyRender.HSBA = new Vector4(0, 0, 0, 0.5f);
            onlyRender.RGBT = new Vector4(0, 0, 0, 1);
            onlyRender.updateShader();

            myFogObject.addChild(onlyRender, new Vector3(0, 0, 60f));
            myFogObject.name = "FogObject";

            LevelObject.getLevelObject().addChild(myFogObject);
            // Kept out of the level's resize calculation, so the large overlay does not enlarge
            // the level's bounds.
            myFogObject.IgnoredChildForResize = true;
            
            myFogObject.HSBA = new Vector4(0, 0, 0, 0);
            myFogObject.updateShader();
            myFogObject.setSequence(0, SequenceSwitchType.Normal);
            myFogObject.TransformDataComponent.SetScale(100, 100);

            myFogObject.TransformDataComponent.SetZ(TerrainPolygons.Z_FOR_FOG);
            myFogObject.TransformDataComponent.ApplyChanges();
            myFogObject.registerForUpdates();

            // Registers the overlay's own collider for hover, and the left-click listener below
            // feeds OnFogClicked.
            myFogObject.registerHoverCollider(
                myFogObject.getCollider());

            myFogObject.setBubbleListener(EventDispatcher._leftClickEvent, OnFogClicked);
        }

        public void ClearRubberSquares()
        {
            for (int i = 0; i < myRubberSquares.Count; i++)
                myRubberSquares[i].destroy();
            
            myRubberSquares.Clear();
        }

        // по стейт машине, холдер ломает
        // координаты, временное решение
        private void OnFogClicked(ni.ui.IEvent clickEvent)
        {
            // For example, a world click at (3, 2) with the level at (1, 0) and levelScale 2
            // becomes (1, 1).
            Vector2 clickPoint = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());

            LevelObject level = LevelObject.getLevelObject();
            Vector2 levelPosition = level.transform.localPosition;
            clickPoint -= levelPosition;
            clickPoint /= LevelObject.levelScale;

            PolyPoint point = new PolyPoint(clickPoint);

            // The first click has no segment to close. Later clicks fix the end of the current
            // segment at the click and file it in myLines.
            if (myPolyPoints.Count > 0)
            {
                myCurrentLine.getLineRenderer().SetPosition
                    (1, new Vector3(point.Position.x, point.Position.y, TerrainPolygons.Z_FOR_GIZMO));

                myLines.Add(myCurrentLine);
            }

            myPolyPoints.Add(point);

            // The label starts at "0" on the point, and update moves it and sets its text.
            ni.game.based.text.TextObjectTMP text =
                ni.game.based.text.TextObjectTMPClass.build("txt",
                    "0", strNormalFont);

            level.addChild(text);
            text.setTextColor(Color.white);

            // Labels and squares are placed 0.1 off the overlay's z.
            text.TransformDataComponent.SetPosition(new Vector3(point.Position.x,
                point.Position.y, myFogObject.transform.localPosition.z - 0.1f));
            
            text.TransformDataComponent.ApplyChanges();

            myCurrentText = text;
            myTexts.Add(text);

            MeshAnimator rubberSquare =
                MeshAnimator.createRubberSquare(level, 0.04f);

            myRubberSquares.Add(rubberSquare);

            point.RubberSquare = rubberSquare;

            // The new segment starts and ends at the click, and update then moves its second end
            // to the mouse. It is built magenta but recoloured red just below.
            myCurrentLine = LineClass.build(Color.magenta, 1, new Vector3(point.Position.x,
                    point.Position.y, TerrainPolygons.Z_FOR_GIZMO), new Vector3(point.Position.x, point.Position.y),
                0.02f);

            level.addChild(myCurrentLine);

            myCurrentLine.transform.localScale = new Vector3(1, 1, 1);
            myCurrentLine.setColor(Color.red, 1);
            point.LineRenderer = myCurrentLine.getLineRenderer();

            rubberSquare.name = "rubber square";
            rubberSquare.TransformDataComponent.SetPosition(
                new Vector3(clickPoint.x, clickPoint.y, myFogObject.transform.localPosition.z - 0.1f));

            rubberSquare.TransformDataComponent.ApplyChanges();
        }

        // Чтобы последняя линия была нормального цвета
        public void update()
        {
            // Does nothing until the first click creates a segment. Reading the last point relies
            // on OnFogClicked setting myPolyPoints and myCurrentLine together.
            if (myCurrentLine != null)
            {
                Vector2 mousePoint = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
                LevelObject level = LevelObject.getLevelObject();
                mousePoint -= (Vector2)level.transform.localPosition;
                mousePoint /= LevelObject.levelScale;

                myCurrentLine.getLineRenderer().SetPosition
                    (1, new Vector3(mousePoint.x, mousePoint.y, TerrainPolygons.Z_FOR_GIZMO));

                myCurrentLine.setColor(Color.red, 1);

                // ставит текст в середину
                Vector2 lastPoint = myPolyPoints[myPolyPoints.Count - 1].Position;
                Vector2 delta = mousePoint - lastPoint;
                float length = delta.magnitude;
                Vector2 middle = lastPoint + delta / 2;

                myCurrentText.TransformDataComponent.SetPosition(new Vector3(middle.x,
                    middle.y, myFogObject.transform.localPosition.z - 0.1f));

                myCurrentText.TransformDataComponent.ApplyChanges();

                // Each level unit counts as 100 px, cut to an integer. For example, a delta of (3,
                // 4) has length 5 and shows "500 px".
                int pixels = (int)(length * 100);
                myCurrentText.setText(pixels + " px", "");
            }
        }

        // создает кнопку в контекстном меню окна террйна
        public void Show(BaseObject target, ContextMenuControl contextMenu)
        {
            // While the editor is open, the menu offers exit. Otherwise it offers entry through
            // EditorController.EditRuler. Both buttons close the menu after they act.
            if (myOpened)
            {
                contextMenu.addButtonItem("Выйти из редактора", 4, 0.28f,
                    delegate
                    {
                        Hide();
                        contextMenu.destroy();
                    });
            }
            else
            {
                contextMenu.addButtonItem("Редактировать террейн", 4, 0.28f,
                    delegate
                    {
                        EditorController.EditRuler();
                        contextMenu.destroy();
                    });
            }
        }

        // ол делит оф
        public void Hide()
        {
            // Resets first, so every temporary object is destroyed before the editor is released
            // and the overlay is removed.
            ResetEditor();

            EditorController.ReleaseEditor(this);
            myFogObject.destroy();
            myOpened = false;
        }

        // удаляет получившиеся линии и текстуры
        private void ClearLinesAndTexts()
        {
            // myTexts includes the current label, so no label survives.
            for (int i = 0; i < myTexts.Count; i++)
                myTexts[i].destroy();

            myTexts.Clear();

            for (int i = 0; i < myLines.Count; i++)
                myLines[i].destroy();

            myLines.Clear();

            // Destroys the segment that follows the mouse and sets it to null, so update stops
            // working on it.
            if (myCurrentLine != null)
            {
                myCurrentLine.destroy();
                myCurrentLine = null;
            }
        }

        // убивает все временные компоненты террайна
        public void ResetEditor()
        {
            ClearLinesAndTexts();
            ClearRubberSquares();

            // Clearing the points together with the lines keeps the next click from trying to
            // close a segment.
            myPolyPoints.Clear();

            BaseObject.staticDestroy(myCurrentLine);
        }

        private void OnLevelScaleChanged(LevelObject.LevelScaleChangedEvent scaleEvent)
        {
            for (int i = 0; i < myRubberSquares.Count; i++)
            {
                MeshAnimator rubberSquare = myRubberSquares[i];
                // The scale falls as the level scale rises, for example to 0.1 at levelScale 2.
                // This offsets the level's scaling of the squares.
                float scale = 0.2f / LevelObject.levelScale;
                rubberSquare.transform.localScale = new Vector3(scale, scale, 1);
            }
        }
    }
}
