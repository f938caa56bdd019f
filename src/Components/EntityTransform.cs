using System.Text;
using System.Collections.Generic;
using UnityEngine;
using App;
using App.Processing;
using Animation2;
using Core;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.tween;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;

namespace Components
{

	/**
	 * Данный компонент включает в себя данные для полного трансформа объекта(отвечает за позицию, скейл и вращение объекта).
	 */
	public class EntityTransform : ComponentKey
	{
		//base
		private static readonly int tweenIndexReference = TweenRegistry.index;
		
		/// <summary>
		/// Index used to look this component up on an entity, for example by DecorComparator and
		/// getComponent calls.
		/// </summary>
		public static readonly int index = TypeRegistry.getInfo(typeof(EntityTransform)).getIndex();

		public static readonly DecorComparator myDecorComparator = new DecorComparator();
		private float myXYAngle; //угол вращения объекта
		private bool myXYAngleChanged; //флаг изменения угла
		private float myViewAngle; //угол вращения объекта только отображения(нет влияния на коллизию или позицию)
		private float myExternalViewAngle; //угол вращения объекта только отображения(нет влияния на коллизию или позицию). Используется для холдера
		private bool myViewAngleChanged; //флаг изменения угла для отображения
		
		private bool mySupportConstantScale;//если объекту необходимо учитывать постоянный размер, умноженный на наш
		
		private float myScaleX = 1f; //величина увеличения объекта
		private float myScaleY = 1f;
		private bool myScaleChanged; //флаг изменения размеров
		
		private float myExternalScaleX = 1f; //величина увеличения объекта. Используется для холдера
		private float myExternalScaleY = 1f;
		private bool myExternalScaleChanged; //флаг изменения размеров
		
		private float myViewScaleX = 1f; //величина увеличения объекта для отображения(нет влияния на коллизию или позицию)
		private float myViewScaleY = 1f;
		private bool myViewScaleChanged; //флаг изменения размеров для отображения
		
		private float myViewX; //смещение объекта для отображения(нет влияния на коллизию или позицию)
		private float myViewY;
		private bool myViewPositionChanged; //флаг изменения для отображения
		
		private bool myViewDeformWasUsedFlag;
		
		private bool myHasAltitude;//есть ли у объекта высота
		private bool myWasAltitude;//была ли высота до изменения
		private float myAltitude;//высота объекта
		
		private float myX; //смещение объекта
		private float myY;
		private float myZ;
		private float oldX;
		private float oldY;
		private float oldZ;
		private bool myXChanged;//флаги изменения координат
		private bool myYChanged;
		private bool myZChanged;
		
		private int myDecorIndex = -1; //порядок декоративного объекта
		private int myLayer = -1; //порядок объекта по слоям(-1 если не начислено)
		
		private BaseObject myBaseObject;//ссылка на BaseObject
		private bool myIsDecor;//декоративный элемент
		private bool myDecorFlagSet; //флаг для сортировки декоративных объектов
		private bool myUseViewDeform; //использовать ли деформацию отображения
		private bool myAutoPosition = true; //обновлять ли позию в кадре
		private bool myUseFramePivot = true; //обновлять ли pivot для анимации
		private bool myIsGround;//определяет, стоит ли объект на земле. Если да, то относительно него высчитвается слой
		
		private bool myAutoUpdate = true; // флаг обновления компонента в синхронной метке
		private bool myLocalPosition = true;//задана ли позиция объека локально
		
		//tween anim
		private bool myUseTweenAnim;
		private TweenAnim myTweenAnim;
		
		//listener
		private ActionHandler myChangeListener;
		
		public EntityTransform()
		{
		}
		
		/// <summary>
		/// Marks the owning entity with ComponentMarker so ApplyChanges runs for it. Does nothing
		/// while auto update is off, so changes made then stay pending in the dirty flags.
		/// </summary>
		private void updateData()
		{
			if (!IsAutoUpdate()) 
			{
				return;
			}
			// Checks first so the marker is added once per entity, not once per change.
			if (getParent().getComponent<ComponentMarker>(ComponentMarker.index) == null)
			{
				getParent().addComponentToEntity(GameContext.entityEngine.getComponent<ComponentMarker>());
			}
		}
		
		private void checkIsTerrain()
		{
			if (GameContext.EditorMode && !Constants.processTerrainFlag && myBaseObject as TerrainPolygons != null)
			{
				Constants.processTerrainFlag = true;
			}
		}
		
		/**
		 * @return смещение по X
		 */
		public float GetX()
		{
			return myX;
		}
		
		/**
		 * @param x смещение по X
		 */
		public void SetX(float x)
		{
			myX = x;
			// Compares against the value last applied in ApplyChanges, not the previous setter
			// value, so moving away and back before an apply clears nothing.
			if (NIMathUtils.notEqual(myX, oldX))
			{
				myXChanged = true;
				checkIsTerrain();
				updateData();
			}
		}
		
		/**
		 * @return смещение по Y
		 */
		public float GetY()
		{
			return myY;
		}
		
		/**
		 * @param y смещение по Y
		 */
		public void SetY(float y)
		{
			myY = y;
			if (NIMathUtils.notEqual(myY, oldY))
			{
				myYChanged = true;
				checkIsTerrain();
				// Layer depth follows Y, so a Y change must recompute Z as well.
				setZInRender(myZ);
				updateData();
			}
		}
		
		/**
		 * @return координата по Z
		 */
		public float GetZ()
		{
			return myZ;
		}
		
		/**
		 * @param z координата по Z
		 */
		public void SetZ(float z)
		{
			// setZInRender may ignore the passed z when a layer or decor rule decides depth, so
			// the result can differ from the argument.
			setZInRender(z);
			if (myZChanged)
			{
				checkIsTerrain();
				updateData();
			}
		}
		
		/**
		 * @return твин для данного трансформа
		 */
		public TweenAnim GetTweenAnim()
		{
			if (myTweenAnim == null)
			{
				myTweenAnim = new TweenAnim();
			}
			return myTweenAnim;
		}
		
		/**
		 * @param tween твин для данного трансформа
		 */
		public void SetTweenAnim(TweenAnim tween)
		{
			// Removes the current tween from the engine before replacing it so the old one stops
			// driving this transform.
			TweenEngine.removeTween(myTweenAnim);
			myTweenAnim = tween;
		}
		
		/**
		 * @return Data container for tween anim
		 */
		public TweenAnimDataContainer GetTweenDataContainer()
		{
			return GetTweenAnim().dataContainer;
		}
		
		/**
		 * @return флаг обновления компонента в синхронной маркере
		 */
		public bool IsAutoUpdate()
		{
			return myAutoUpdate;
		}
		
		public void SetAutoUpdate(bool value)
		{
			myAutoUpdate = value;
			updateData();
		}
		
		/**
		 * @return флаг позиции по отношению к родителю
		 */
		public bool IsLocalPosition()
		{
			return myLocalPosition;
		}
		
		public void SetLocalPosition(bool value)
		{
			myLocalPosition = value;
			setZInRender(myZ);
			updateData();
		}
		
		/**
		 * @return проигрывать ли твин анимацию сразу сразу поле загрузки
		 */
		public bool IsUseTweenAnim()
		{
			return myUseTweenAnim;
		}
		
		/**
		 * @param use проигрывать ли твин анимацию сразу сразу поле загрузки
		 */
		public void SetUseTweenAnim(bool use)
		{
			myUseTweenAnim = use;
			updateData();
		}
		
		/**
		 * @param listener слушатель изменения позиции
		 */
		public void SetChangeListener(ActionHandler listener)
		{
			myChangeListener = listener;
		}
		
		/**
		 * @return слой отображения
		 */
		public int GetLayer()
		{
			return myLayer;
		}
		
		public void SetLayer(int value)
		{
			// The event carries the old layer, so it is fired before the field is overwritten. It
			// is fired only on a real change, while Z is recalculated every time.
			if (myLayer != value)
				GameContext.eventRouter.fireEvent(new LayerChangedEvent(myBaseObject, myLayer, value));
			
			myLayer = value;
			setZInRender(myZ);
			updateData();
		}
		
		public bool IsDecorFlagSet()
		{
			return myDecorFlagSet;
		}
		
		public void SetDecorFlagSet(bool value)
		{
			myDecorFlagSet = value;
		}
		
		public int GetDecorIndex()
		{
			return myDecorIndex;
		}
		
		public void SetDecorIndex(int value)
		{
			myDecorIndex = value;
			updateData();
		}
		
		public bool IsAutoPosition()
		{
			return myAutoPosition;
		}
		
		public void SetAutoPosition(bool value)
		{
			myAutoPosition = value;
		}
		
		public bool IsDecor()
		{
			return myIsDecor;
		}
		
		public void SetDecor(bool value) 
		{
			bool changed = myIsDecor != value;
			myIsDecor = value;
			setZInRender(myZ);
			if (changed)
			{
				((EELevelObject)LevelObject.getLevelObject()).changeIsDecorFlag(this);
				updateData();
			}
		}
		
		public bool IsUseViewDeform()
		{
			return myUseViewDeform;
		}
		
		public void SetUseViewDeform(bool value)
		{
			myUseViewDeform = value;
		}

		public bool IsUseFramePivot()
		{
			return myUseFramePivot;
		}
		
		public void SetUseFramePivot(bool value)
		{
			myUseFramePivot = value;
		}
		
		public bool IsGround()
		{
			return myIsGround;
		}
		
		public void SetGround(bool value)
		{
			myIsGround = value;
			setZInRender(myZ);
			updateData();
		}
		
		public BaseObject GetBaseObject()
		{
			return myBaseObject;
		}
		
		public void SetBaseObject(BaseObject baseObject)
		{
			myBaseObject = baseObject;
		}
		
		private bool isTerrain()
		{
			return myBaseObject is TerrainPolygons;
		}
		
		/**
		 * задает сразу 3 координаты
		 * @param vector3 - кооринаты
		 */
		public void SetPosition(Vector3 vector3)
		{
			SetX(vector3.x);
			SetY(vector3.y);
			SetZ(vector3.z);
		}
		
		/**
		 * задает 2 координаты
		 * @param x - коорината по x
		 * @param y - кооринаta по y
		 */
		public void SetPositionXY(float x, float y)
		{
			SetX(x);
			SetY(y);
		}
		
		/**
		 * задает 3 координаты
		 * @param x - координата по x
		 * @param y - координаta по y
		 * @param z - координата по z
		 */
		public void SetPositionXYZ(float x, float y, float z)
		{
			SetX(x);
			SetY(y);
			SetZ(z);
		}
		
		/**
		 * Задает позицию в пространстве
		 * @param alt - позиция в пространстве
		 */
		public void SetAltitude(float alt)
		{
			// An equal value returns early, so myWasAltitude keeps the state from the last real
			// change.
			if (NIMathUtils.equal(myAltitude, alt))
			{
				return;
			}
			
			// Remembering the previous state lets ApplyChanges reset the shadow once more when
			// altitude drops back to zero.
			myWasAltitude = myHasAltitude;
			myAltitude = alt;
			myHasAltitude = NIMathUtils.notZero(myAltitude);
			
			// Going back to zero does not mark the entity; the shadow reset waits for the next
			// ApplyChanges triggered by another change.
			if (myHasAltitude)
			{
				if (myBaseObject is MeshAnimator)
				{
					((MeshAnimator)myBaseObject).removeKeyFramesFromShadow();
				}
				updateData();
			}
		}
		
		public float GetAltitude()
		{
			return myAltitude;
		}
		
		/**
		 * сбрасывает параметры
		 */
		public override void Reset()
		{
			myHasAltitude = false;
			myWasAltitude = false;
			myAltitude = 0f;
			
			if (myTweenAnim != null)
			{
				TweenEngine.removeTween(myTweenAnim);
				myTweenAnim.destroy();
			}
			myTweenAnim = null;
			
			myXYAngle = 0f;
			myViewAngle = 0f;
			myExternalViewAngle = 0f;
			myXYAngleChanged = true;
			myViewAngleChanged = true;
			mySupportConstantScale = false;
			myScaleX = 1f;
			myScaleY = 1f;
			myExternalScaleX = 1f;
			myExternalScaleY = 1f;
			myScaleChanged = true;
			myExternalScaleChanged = true;
			myViewScaleX = 1f;
			myViewScaleY = 1f;
			myViewScaleChanged = true;
			myViewX = 0f;
			myViewY = 0f;
			myViewPositionChanged = true;
			myViewDeformWasUsedFlag = false;
			SetUseFramePivot(true);
			
			myX = 0f;
			myY = 0f;
			myZ = 0f;
			SetAutoUpdate(true);
			myLocalPosition = true;
			myBaseObject = null;
			myIsDecor = false;
			SetUseViewDeform(false);
			SetDecorFlagSet(false);
			myIsGround = false;
			myLayer = -1;
			myDecorIndex = -1;

			myChangeListener = null;
			
			myUseTweenAnim = false;
		}
		
		/// <summary>
		/// Terrain objects ignore rotation. The same rule applies to every scale and view offset
		/// setter below.
		/// </summary>
		public void SetXYAngle(float angle)
		{
			if (!isTerrain())
			{
				myXYAngle = angle;
				myXYAngleChanged = true;
				updateData();
			}
		}
		
		public float GetXYAngle()
		{
			return myXYAngle;
		}
		
		public void SetViewAngle(float angle)
		{
			myViewAngle = angle;
			myViewAngleChanged = true;
			updateData();
		}
		
		/**
		 * задает угол дополнительного поворота для применения на холдере
		 * @param angle - угол дополнительного поворота
		 */
		public void SetExternalViewAngle(float angle)
		{
			myExternalViewAngle = angle;
			myViewAngleChanged = true;
			updateData();
		}
		
		public float GetViewAngle()
		{
			return myViewAngle;
		}
		
		/**
		 * возвращает угол дополнительного поворота, который применяется на холдере
		 * @return угол дополнительного поворота, который применяется на холдере
		 */
		public float GetExternalViewAngle()
		{
			return myExternalViewAngle;
		}

		/**
		 * задает применение постоянного размера, умноженного на заданный
		 * @param use - флаг применения
		 */
		public void SetConstantScale(bool use)
		{
			mySupportConstantScale = use;
			updateData();
		}
		
		public void SetScale(float x, float y)
		{
			if (!isTerrain())
			{
				myScaleX = x;
				myScaleY = y;
				myScaleChanged = true;
				updateData();
			}
		}
		
		/**
		 * задает коэффициенты дополнительного скейла для применения на холдере
		 * @param x - коэффициент скейла по оси х
		 * @param y - коэффициент скейла по оси у
		 */
		public void SetExternalScale(float x, float y)
		{
			if (!isTerrain())
			{
				myExternalScaleX = x;
				myExternalScaleY = y;
				myExternalScaleChanged = true;
				updateData();
			}
		}
		
		/**
		 * задает коэффициенты скейла для отображения
		 * @param x - коэффициент скейла для отображения по оси х
		 * @param y - коэффициент скейла для отображения по оси у
		 */
		public void SetViewScale(float x, float y)
		{
			if (!isTerrain())
			{
				myViewScaleX = x;
				myViewScaleY = y;
				myViewScaleChanged = true;
				updateData();
			}
		}
		
		public void SetViewPosition(float x, float y)
		{
			if (!isTerrain())
			{
				myViewX = x;
				myViewY = y;
				myViewPositionChanged = true;
				updateData();
			}
		}

		public void SetScaleX(float x)
		{
			if (!isTerrain())
			{
				myScaleX = x;
				myScaleChanged = true;
				updateData();
			}
		}

		public void SetScaleY(float y)
		{
			if (!isTerrain())
			{
				myScaleY = y;
				myScaleChanged = true;
				updateData();
			}
		}

		/**
		 * задает смещение для отображения по x
		 * @param x - смещение для отображения по x
		 */
		public void SetViewX(float x)
		{
			if (!isTerrain())
			{
				myViewX = x;
				myViewPositionChanged = true;
				updateData();
			}
		}
		
		/**
		 * задает смещение для отображения по y
		 * @param y - смещение для отображения по y
		 */
		public void SetViewY(float y)
		{
			if (!isTerrain())
			{
				myViewY = y;
				myViewPositionChanged = true;
				updateData();
			}
		}

		public void SetExternalScaleX(float x)
		{
			if (!isTerrain())
			{
				myExternalScaleX = x;
				myExternalScaleChanged = true;
				updateData();
			}
		}

		public void SetExternalScaleY(float y)
		{
			if (!isTerrain())
			{
				myExternalScaleY = y;
				myExternalScaleChanged = true;
				updateData();
			}
		}

		public void SetViewScaleX(float x)
		{
			if (!isTerrain())
			{
				myViewScaleX = x;
				myViewScaleChanged = true;
				updateData();
			}
		}

		public void SetViewScaleY(float y)
		{
			if (!isTerrain())
			{
				myViewScaleY = y;
				myViewScaleChanged = true;
				updateData();
			}
		}

		public float GetScaleX()
		{
			return myScaleX;
		}

		public float GetScaleY()
		{
			return myScaleY;
		}
		
		/**
		 * возвращает коэффициент дополнительного скейла для применения на холдере по x
		 * @return коэффициент дополнительного скейла для применения на холдере по x
		 */
		public float GetExternalScaleX()
		{
			return myExternalScaleX;
		}
		
		/**
		 * возвращает коэффициент дополнительного скейла для применения на холдере по y
		 * @return коэффициент дополнительного скейла для применения на холдере по y
		 */
		public float GetExternalScaleY()
		{
			return myExternalScaleY;
		}

		/**
		 * возвращает коэффициент скейла для отображения по x
		 * @return коэффициент скейла для отображения по x
		 */
		public float GetViewScaleX()
		{
			return myViewScaleX;
		}
		
		/**
		 * возвращает коэффициент скейла для отображения по y
		 * @return коэффициент скейла для отображения по y
		 */
		public float GetViewScaleY()
		{
			return myViewScaleY;
		}
	
		/**
		 * возвращает смещение для отображения по x
		 * @return смещение для отображения по x
		 */
		public float GetViewX()
		{
			return myViewX;
		}
		
		/**
		 * возвращает смещение для отображения по y
		 * @return смещение для отображения по y
		 */
		public float GetViewY()
		{
			return myViewY;
		}
	
		/**
		 * возвращает вектор увеличения объекта
		 * @return вектор увеличения объекта
		 */
		public Vector3 GetScale()
		{
			return new Vector3(myScaleX, myScaleY, 1);
		}
		
		/**
		 * возвращает вектор дополнительного скейла для отображения на холдере
		 * @return вектор дополнительного скейла для на холдере
		 */
		public Vector3 GetViewScale()
		{
			// The view scale is multiplied by the holder's external scale, so 2 times 0.5 gives 1
			// on the anchor.
			return new Vector3(myViewScaleX * myExternalScaleX, myViewScaleY * myExternalScaleY, 1);
		}
		
		/**
		 * возвращает вектор увеличения объекта
		 * @return вектор увеличения объекта
		 */
		public Vector3 GetScaleVector2()
		{
			return new Vector2(myScaleX, myScaleY);
		}
		
		/**
		 * возвращает координаты смещения объекта
		 * @return координаты смещения объекта
		 */
		public Vector3 GetPosition()
		{
			return new Vector3(myX, myY, myZ);
		}
		
		/**
		 * возвращает координаты смещения объекта без координаты Z
		 * @return координаты смещения объекта без координаты Z
		 */
		public Vector2 GetPosition2D()
		{
			return new Vector2(GetX(), GetY());
		}
		
		/**
		 * возвращает координаты смещения объекта округленные до сотых
		 * @return координаты смещения объекта округленные до сотых
		 */
		public Vector3 GetRoundedPosition()
		{
			return new Vector3(NIMathUtils.roundXdigits(myX, 2), NIMathUtils.roundXdigits(myY, 2), myZ);
		}
		
		/// <summary>
		/// Positions are rounded to hundredths only when neither X nor Y changed, so fresh moves
		/// are applied exactly. For example, 1.237 becomes 1.24.
		/// </summary>
		private Vector3 getRoundedVector3ForTweenDataComponent()
		{
			if (!myXChanged && !myYChanged)
			{
				return GetRoundedPosition();
			}
			return GetPosition();
		}
		
		/**
		 * задает координату Z и применяет позицию к трансформу объекта
		 * @param z - координата по Z
		 */
		 public void ApplyZ(float z)
		 {
			myZ = z;
			Vector3 vector3;
			if (myLocalPosition)
			{
				vector3 = applyLocalPosition(myBaseObject.transform);
			}
			else 
			{
				vector3 = applyWorldPosition(myBaseObject.transform);
			}
			myX = vector3.x;
			myY = vector3.y;
			myZ = vector3.z;
			updateData();
		 }
		
		private Vector3 applyLocalPosition(Transform transform)
		{
			Vector3 position = getRoundedVector3ForTweenDataComponent();
			transform.localPosition = position;
			return position;
		}
		
		private Vector3 applyWorldPosition(Transform transform)
		{
			Vector3 position = getRoundedVector3ForTweenDataComponent();
			transform.position = position;
			return position;
		}
		
		/**
		 * сокращение для передачи трансформа из одной точки в другую
		 */
		public void updateTDCFromPoint(EntityTransform tdc, TweenPoint tweenPoint)
		{
			tdc.SetViewX(tweenPoint.x);
			tdc.SetViewY(tweenPoint.y);
			tdc.SetExternalScale(tweenPoint.scaleX, tweenPoint.scaleY);
			tdc.SetExternalViewAngle(tweenPoint.angle);
			updateData();
		}
		
		/**
		 * Проигрывает твин анимацию, заданную через SetTweenAnim(TweenAnim tween) или созданную по умолчанию
		 */
		public void PlayTween()
		{
			GetTweenAnim().setTDC(this);
			GetTweenAnim().prepareAndPlayTweenAnim();
		}
		
		/**
		 * Останавливает анимацию на данном трансформе
		 */
		public void StopTween()
		{
			TweenEngine.removeTween(GetTweenAnim());
		}
		
		/**
		 * 
		 * @return играется ли твин
		 */
		public bool IsTweenPlaying()
		{
			return TweenEngine.contains(GetTweenAnim());
		}

		/// <summary>
		/// The shadow part moves down by the altitude. It grows by altitude/10 and fades by the
		/// same amount, so at altitude 5 the scale is 1.5 and alpha 0.5. From altitude 10 on, alpha
		/// is 0 or below.
		/// </summary>
		private void updateShadow()
		{
			MeshAnimatorComponent arc = GetBaseObject().getEntity().getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			if (arc == null)
			{
				return;
			}
			BaseObject shadowPart = arc.GetMeshAnimator().getPart(PartTypeEnum.shadow);
			if (shadowPart == null)
			{
				return;
			}
			shadowPart.TransformDataComponent.SetY(-myAltitude);
			float scaleStep = myAltitude / 10F; //высота, на которой объект становится прозрачным
			float scale = (1F + scaleStep);
			shadowPart.TransformDataComponent.SetScale(scale, scale);
			shadowPart.setAlpha(1F - scaleStep);
			shadowPart.TransformDataComponent.ApplyChanges();
		}
		
		/// <summary>
		/// Splits 200 units of depth evenly across the configured number of layers.
		/// </summary>
		private static readonly float LAYERS_DISTANCE = (200F / ConfigConstants.LayersNumber());
		
		/**
		 * @param pointOfSight - точка зрения(например нижний край)
		 * @param layer - выбранный слой
		 * @return Координата Z, которая относит его к заданному слою и точке зрения
		 */
		public static float CalculateZ(int layer, float pointOfSight)
		{
			return -layer * LAYERS_DISTANCE + pointOfSight / 200;
		}
		
		/// <summary>
		/// Decor sits one layer step past its layer, with each decor index 0.0001 nearer the
		/// negative end. Layer 0, index 3 with 10 layers gives -20.0003.
		/// </summary>
		public static float CalculateDecorZ(int decorIndex, int layer)
		{
			return -LAYERS_DISTANCE * (layer + 1) - decorIndex * 0.0001F;
		}
		
		/**
		 * задает у объекта позиция в пространстве для более короткого доступа в рендер
		 */
		private void setZInRender(float customZ)
		{
			if (myLocalPosition)
			{
				if (!myIsDecor)
				{
					if (myLayer != -1)
					{
						float pointOfSight = GetY();
						if (myIsGround)
						{
							// Ground objects sort by their lower bound rather than their origin.
							pointOfSight += myBaseObject.getBoundsMaxY(this);
						}
						myZ = CalculateZ(myLayer, pointOfSight);
					}
					else 
					{
						myZ = customZ;
					}
				}
				else 
				{
					myZ = CalculateDecorZ(myDecorIndex, myLayer);
				}
			}
			else 
			{
				myZ = customZ;
			}
			
			if (NIMathUtils.notEqual(myZ, oldZ))
			{
				myZChanged = true;
				updateData();
			}
		}
		
		/// <summary>
		/// Pushes the pending dirty parts onto the Unity transform and the view anchor, then clears
		/// the flags. When nothing needed applying, the marker is removed, so ApplyChanges stops
		/// running until the next change.
		/// </summary>
		public void ApplyChanges()
		{
			bool changeMatrix = false;
			if (myHasAltitude || myWasAltitude)
			{
				updateShadow();
				changeMatrix = true;
			}
			
			Transform transform = myBaseObject.transform;
			
			bool changedPosition = myXChanged || myYChanged || myZChanged;
			if (changedPosition)
			{
				changeMatrix = true;
				Vector3 vector3;
				if (myLocalPosition)
				{
					vector3 = applyLocalPosition(transform);
				}
				else 
				{
					vector3 = applyWorldPosition(transform);
				}
				myX = vector3.x;
				myY = vector3.y;
				myZ = vector3.z;
				myXChanged = false;
				myYChanged = false;
				myZChanged = false;
				// Saves what was applied as the baseline that the setters compare against.
				oldX = myX;
				oldY = myY;
				oldZ = myZ;
			}
			if (myXYAngleChanged)
			{
				transform.localRotation = Quaternion.Euler(0, 0, myXYAngle);
				myXYAngleChanged = false;
				changeMatrix = true;
			}
			// Constant scale is reapplied on every call, divided by the level's scale so the
			// object keeps its on-screen size. A zero level scale gives infinity.
			if (mySupportConstantScale)
			{
				float x = 1f;
				float y = 1f;
				LevelObject level = LevelObject.getLevelObject();
				if (level != null)
				{
					Vector3 scale = level.transform.localScale;
					x = scale.x;
					y = scale.y;
				}
				
				Vector3 s = GetScale();
				transform.localScale = new Vector3(s.x / x, s.y / y, s.z);
				myScaleChanged = false;
				changeMatrix = true;
			}
			else if (myScaleChanged)
			{
				transform.localScale = GetScale();
				myScaleChanged = false;
				changeMatrix = true;
			}
			
			if (IsUseViewDeform() || IsUseTweenAnim())
			{
				changeMatrix = true;
				// On the first use after a pause, all view parts are forced dirty because the
				// anchor may still hold reset values.
				if (!myViewDeformWasUsedFlag)
				{
					myViewAngleChanged = true;
					myViewScaleChanged = true;
					myViewPositionChanged = true;
				}
				GameObject anchorView = myBaseObject._sys_getAnchorObject(IsUseFramePivot());
				myViewDeformWasUsedFlag = true;
				if (myViewPositionChanged)
				{
					anchorView.transform.localPosition = new Vector3(myViewX, myViewY, 0);
					myViewPositionChanged = false;
				}
				if (myViewAngleChanged)
				{
					anchorView.transform.localRotation = Quaternion.Euler(0, 0, myViewAngle + myExternalViewAngle);
					myViewAngleChanged = false;
				}
				if (myViewScaleChanged || myExternalScaleChanged)
				{
					anchorView.transform.localScale = GetViewScale();
					myViewScaleChanged = false;
					myExternalScaleChanged = false;
				}
			}
			else if (myViewDeformWasUsedFlag)
			{
				changeMatrix = true;
				myViewDeformWasUsedFlag = false;
				Transform t = myBaseObject._sys_getAnchorObject(IsUseFramePivot()).transform;
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.Euler(0, 0, 0);
				t.localScale = Vector3.one;
			}
			
			// The listener is called only for position changes, after the transform is written.
			if (changedPosition && myChangeListener != null)
			{
				myChangeListener();
			}
			
			if (!changeMatrix)
			{
				getParent().removeComponent(typeof(ComponentMarker));
			}
		}
		
		/// <summary>
		/// Scale and angles are saved relative to the registry defaults for the asset name, so
		/// values equal to the defaults are left out. The name key is read back from the
		/// serializer, so the base class must write it first.
		/// </summary>
		public override void serialize(JsonSerializer serializer)
		{
			//трансформ
			base.serialize(serializer);
			
			float x = NIMathUtils.roundXdigits(GetX(), 2);
			if (NIMathUtils.notZero(x))
				serializer.add("x", x);

			float y = NIMathUtils.roundXdigits(GetY(), 2);
			if (NIMathUtils.notZero(y))
				serializer.add("y", y);
			
			//scale 
			float defScaleX = 1f;
			float defScaleY = 1f;
			float defViewScaleX = 1f;
			float defViewScaleY = 1f;
			float defAngle = 0f;
			float defViewAngle = 0f;
			Str frameId = serializer.getStr("name");
			if (!Str.isNullOrEmpty(frameId))
			{
				TransformData transform = GetRegistryEntry(frameId);
				defScaleX = transform.ScaleX;
				defScaleY = transform.ScaleY;
				defViewScaleX = transform.ViewScaleX;
				defViewScaleY = transform.ViewScaleY;
				defAngle = transform.XYAngle;
				defViewAngle = transform.ViewAngle;
			}
			// A zero registry scale makes this division infinite or NaN.
			float scaleX = GetScaleX()/defScaleX;
			if (NIMathUtils.notEqual(scaleX, 1f))
				serializer.add("scaleX", scaleX);
			
			float scaleY = GetScaleY()/defScaleY;
			if (NIMathUtils.notEqual(scaleY, 1f))
				serializer.add("scaleY", scaleY);
			
			float viewScaleX = GetViewScaleX()/defViewScaleX;
			if (NIMathUtils.notEqual(viewScaleX, 1f))
				serializer.add("viewScaleX", viewScaleX);
			
			float viewScaleY = GetViewScaleY()/defViewScaleY;
			if (NIMathUtils.notEqual(viewScaleY, 1f))
				serializer.add("viewScaleY", viewScaleY);
			
			float angle = GetXYAngle() - defAngle;
			if (NIMathUtils.notZero(angle))
				serializer.add("angle", angle);
			
			float viewAngle = GetViewAngle() - defViewAngle;
			if (NIMathUtils.notZero(viewAngle))
				serializer.add("viewAngle", viewAngle);
			
			if (myIsDecor)
				serializer.add("isDecor", myIsDecor);
			
			if (IsUseViewDeform())
				serializer.add("useViewDeform", IsUseViewDeform());
			
			if (!IsUseFramePivot())
				serializer.add("useFramePivot", IsUseFramePivot());
			
			if (!IsAutoPosition())
				serializer.add("isAutoPosition", false);
			
			// The layer is always written, even when it is -1, unlike the other keys.
			serializer.add("layerNumber", myLayer);
			
			if (!GameContext.EditorMode && myBaseObject != null)
			{
				serializer.addIfTrue("inactive", !myBaseObject.isActive());
			}

			//tween data
			SerializeTweenAnim(serializer, frameId);
		}
		
		/**
		 * Сериализует tween анимацию данного компонента
		 * @param serializer serializer - JSON объект, куда добавить данные
		 * @param frameId - Frame name id
		 */
		public void SerializeTweenAnim(JsonSerializer serializer, Str frameId)
		{
			TweenAnimDataContainer refTweenAnim = AnimatorRegistry.getTweenAnimRegistry(frameId.String);
			if (refTweenAnim == null || !TweenAnimDataContainer.isIdenticalTweenDatas(refTweenAnim, GetTweenAnim().dataContainer))
			{
				if (IsUseTweenAnim())
				{
					serializer.add("useTweenAnim", true);
					JsonSerializer animSerializer = serializer.addObject("tweenAnimData"); 
					GetTweenAnim().serialize(animSerializer);
				}
			}
			if (refTweenAnim != null && !IsUseTweenAnim())
			{
				serializer.add("useTweenAnim", false);
			}
		}
		
		public override void unSerialize(JsonSerializer serializer)
		{
			//transform
			base.unSerialize(serializer);
			
			// Deactivation is deferred to after level load rather than done here during reading.
			if (GetBaseObject() != null && serializer.getBool("inactive", false))
			{
				LevelObject.addDeferredLink(DeactiveObjectAfterLoad);
			}
			
			SetX(serializer.getFloat("x", 0f));
			SetY(serializer.getFloat("y", 0f));
			
			//scale
			float defScaleX = 1f;
			float defScaleY = 1f;
			float defViewScaleX = 1f;
			float defViewScaleY = 1f;
			float defAngle = 0f;
			float defViewAngle = 0f;
			Str frameId = serializer.getStr("name");
			if (!Str.isNullOrEmpty(frameId))
			{
				TransformData transform = GetRegistryEntry(frameId);
				defScaleX = transform.ScaleX;
				defScaleY = transform.ScaleY;
				defViewScaleX = transform.ViewScaleX;
				defViewScaleY = transform.ViewScaleY;
				defAngle = transform.XYAngle;
				defViewAngle = transform.ViewAngle;
			}
			
			float scaleX = serializer.getFloat("scaleX", 1f) * defScaleX;
			// Missing or zero factors fall back to the registry default rather than producing a
			// zero scale.
			if (NIMathUtils.zero(scaleX))
				scaleX = defScaleX;
			
			float scaleY = serializer.getFloat("scaleY", 1f) * defScaleY;
			if (NIMathUtils.zero(scaleY))
				scaleY = defScaleY;
			
			float viewScaleX = serializer.getFloat("viewScaleX", 1f) * defViewScaleX;
			if (NIMathUtils.zero(viewScaleX))
				viewScaleX = defViewScaleX;
			
			float viewScaleY = serializer.getFloat("viewScaleY", 1f) * defViewScaleY;
			if (NIMathUtils.zero(viewScaleY))
				viewScaleY = defViewScaleY;
			
			SetScale(scaleX, scaleY);
			SetXYAngle(serializer.getFloat("angle", 0f) + defAngle);
			SetViewAngle(serializer.getFloat("viewAngle", 0f) + defViewAngle);
			SetViewScale(viewScaleX, viewScaleY);
			
			myIsDecor = serializer.getBool("isDecor", false);
			SetUseViewDeform(serializer.getBool("useViewDeform", false));
			SetUseFramePivot(serializer.getBool("useFramePivot", true));
			// The ground flag is never read from the saved data; it always comes from the registry
			// for the asset name.
			myIsGround = AnimatorRegistry.getGroundToRegistry(frameId.String);
			SetAutoPosition(serializer.getBool("isAutoPosition", true));
			myLayer = serializer.getInt("layerNumber", -1);

			//tween
			bool useTweenAnim;
			// When the key is missing, a registry tween for the asset turns the tween on
			// automatically. When the key is present, the saved flag decides.
			if (!serializer.getBool("useTweenAnim", out useTweenAnim, false))
			{
				TweenAnimDataContainer refTweenAnim = AnimatorRegistry.getTweenAnimRegistry(frameId.String);
				if (refTweenAnim != null)
				{
					GetTweenAnim().dataContainer.setAs(refTweenAnim);
					GetTweenAnim().apply();
					SetUseTweenAnim(true);
				}
			}
			else 
			{
				deserializeTweenAnim(useTweenAnim, serializer);
			}
			
			// The transform is applied before the tween starts so the tween begins from the loaded
			// state. Depth is recomputed last, once layer and decor are set.
			ApplyChanges();
			
			if (IsUseTweenAnim())
			{
				PlayTween();
			}
			
			setZInRender(myZ);
		}
		
		/**
		 * Десериализует tween анимацию данного компонента
		 * @param useTween - записанный флаг использования tween анимации для объекта
		 * @param serializer - JSON объект, из которого прочитать
		 */
		private void deserializeTweenAnim(bool useTween, JsonSerializer serializer)
		{
			SetUseTweenAnim(useTween);
			if (IsUseTweenAnim())
			{
				GetTweenAnim().unSerialize(serializer.getObject("tweenAnimData")); 
			}
		}
		
		/**
		 * Нормализует угол поворота в интервал 0 <= x <= 360
		 */
		public static float NormalizeAngle(float angle)
		{
			if (angle >= 360)
			{
				angle -= ((int)angle / 360) * 360;
			}
			else if (angle < 0)
			{
				angle = (360 - NormalizeAngle(-angle));
			}
			return angle;
		}

		//Глобальный регистр зафиксировнных данных
		private static readonly Dictionary<Str, TransformData> TRANSFORM_REGISTRY = new Dictionary<Str, TransformData>();
		
		private static readonly Str strConfigTransformDataRegistry = Str.create("Config/transformDataRegistry");
		public static void LoadTransformRegistry()
		{
			TRANSFORM_REGISTRY.Clear();
			JsonSerializer serializer = JsonSerializer.createFromCommonTextFile(strConfigTransformDataRegistry, false);
			if (serializer != null)
			{
				JsonSerializer.Array array = serializer.getJsonSerializerArray("objectsGlobalTransformData");
				for (int i = 0; i < array.size(); ++i)
				{
					Str frameName = array.getItem(i).getStr("name");
					float scaleX = array.getItem(i).getFloat("scaleX", 1f);
					float scaleY = array.getItem(i).getFloat("scaleY", 1f);
					float viewScaleX = array.getItem(i).getFloat("viewScaleX", 1f);
					float viewScaleY = array.getItem(i).getFloat("viewScaleY", 1f);
					// Angles are read as integers here, so fractional registry angles are
					// truncated when loaded.
					int angle = array.getItem(i).getInt("angle", 0);
					int viewAngle = array.getItem(i).getInt("viewAngle", 0);
					if (!Str.isNullOrEmpty(frameName))
					{
						TransformData transform = GetRegistryEntry(frameName);
						transform.ScaleX = scaleX;
						transform.ScaleY = scaleY;
						transform.ViewScaleX = viewScaleX;
						transform.ViewScaleY = viewScaleY;
						transform.XYAngle = angle;
						transform.ViewAngle = viewAngle;
					}
				}
			}
		}
		
		/**
		 * Сериализует регистр трансформа
		 */
		public static void SaveTransformRegistry()
		{
			JsonSerializer serializer = new JsonSerializer();
			JsonSerializer.Array array = serializer.addArray("objectsGlobalTransformData", null);
			List<Str> frameNames = new List<Str>(TRANSFORM_REGISTRY.Keys);
			// Keys are sorted so the saved file comes out in the same order on every save.
			// Identity entries are skipped.
			frameNames.Sort();
			foreach (Str frameName in frameNames)
			{
				TransformData transform = GetRegistryEntry(frameName);
				if (transform.IsIdentity())
				{
					continue;
				}
				JsonSerializer itemSerializer = array.addItem();
				
				itemSerializer.add("name", frameName);
				if (NIMathUtils.notEqual(transform.ScaleX, 1f))
					itemSerializer.add("scaleX", transform.ScaleX);
				if (NIMathUtils.notEqual(transform.ScaleY, 1f))
					itemSerializer.add("scaleY", transform.ScaleY);
				if (NIMathUtils.notEqual(transform.ViewScaleX, 1f))
					itemSerializer.add("viewScaleX", transform.ViewScaleX);
				if (NIMathUtils.notEqual(transform.ViewScaleY, 1f))
					itemSerializer.add("viewScaleY", transform.ViewScaleY);
				if (NIMathUtils.notZero(transform.XYAngle))
					itemSerializer.add("angle", transform.XYAngle);
				if (NIMathUtils.notZero(transform.ViewAngle))
					itemSerializer.add("viewAngle", transform.ViewAngle);
			}
			
			TextFileWriter file = new TextFileWriter("Assets/Resources/Common/Config/transformDataRegistry.txt",
				Encoding.UTF8);
			file.WriteAll(serializer.serialize());
		}

		/// <summary>
		/// Creates and stores an identity entry when the name is missing, so lookups, including
		/// those made while serializing, grow the registry.
		/// </summary>
		public static TransformData GetRegistryEntry(Str frameName)
		{
			TransformData data;
			TRANSFORM_REGISTRY.TryGetValue(frameName, out data);
			if (data == null)
			{
				data = new TransformData();
				TRANSFORM_REGISTRY.Add(frameName, data);
			}
			return data;
		}
		
		public static bool HasBaseObject(EntityTransform component)
		{
			if (component == null || component.GetBaseObject() == null)
			{
				return false;
			}
			return true;
		}
		
		private void DeactiveObjectAfterLoad()
		{
			GetBaseObject().setActive(false);
		}
	}
}
