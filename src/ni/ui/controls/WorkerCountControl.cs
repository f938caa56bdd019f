/*
 * Drives a counter for choosing how many workers of one role to use, made of an icon, a
 * "selected/max" text and decrement and increment buttons. onObjectCreated finds the child
 * controls and builds the role's icon when a role is already set, as after unSerializeExtra.
 * initialize must follow it, because it reads the available count and drives the text and buttons
 * found there. Each accepted click moves the count by one within 0 and the maximum, and reports +1
 * or -1 to the click delegate.
 */
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;

namespace ni.ui.controls
{
	public class WorkerCountControl : MeshAnimator
	{
		/// <summary>
		/// Вызывается каждый раз при нажатии кнопки «+» или кнопки «-»
		/// (увеличивается или уменьшается <see cref="SelectedWorkersCount"/>) 
		/// </summary>
		private ValueCallback<int> onClickDelegate = delta => { };

		/// <summary>
		/// Built from the role's icon name, or else taken from the child named "icon";
		/// setWorkerIcon compares its name to decide whether to rebuild it.
		/// </summary>
		private MeshAnimator myIcon;

		private TextObjectTMP myCountText;
		private ButtonControl myDecButton;
		private ButtonControl myIncButton;

		private int mySelectedWorkersCount;
		public int SelectedWorkersCount => mySelectedWorkersCount;

		private int myMaxWorkerCount;

		private Str myWorkerRole;
		public Str WorkerRole => myWorkerRole;

		private NIContainer myIconContainer;

		private bool isControlEnabled;

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			myIconContainer = findChildByNameAndTypeDeep<NIContainer>("iconContainer");

			if (!Str.isNullOrEmpty(myWorkerRole))
			{
				Str iconName = LogicHelper.getIcon2Name(myWorkerRole);
				myIcon = UIUtils.createIcon(myIconContainer, iconName);
			}

			// This lookup runs only when no icon was created just above, so a created icon is kept
			// rather than replaced by the child named "icon" (or null).
			if (myIcon == null)
			{
				myIcon = findChildByNameAndTypeDeep<MeshAnimator>("icon");
			}

			myCountText = findChildByNameAndTypeDeep<TextObjectTMP>("countText");
			myDecButton = findChildByNameAndTypeDeep<ButtonControl>("decButton");
			myIncButton = findChildByNameAndTypeDeep<ButtonControl>("incButton");
		}

		/// <summary>
		/// Rebuilds the icon only when it is missing or its name differs from the role's icon name,
		/// so a new iconScale takes effect only on a rebuild. An empty icon name is logged and
		/// keeps the current icon.
		/// </summary>
		private void setWorkerIcon(float iconScale)
		{
			Str newIcon = LogicHelper.getIcon2Name(myWorkerRole);
			if (Str.isNullOrEmpty(newIcon))
			{
				GameContext.GetErrorLogger(LogLevel.debug)?.Log($"Не найдена иконка для рабочего: {myWorkerRole}");
				return;
			}

			if (myIcon == null)
			{
				addIcon(newIcon, iconScale);
			}
			else if (myIcon.getName() != newIcon)
			{
				myIcon.clearLayouts();
				myIcon.destroy();
				addIcon(newIcon, iconScale);
			}
		}

		private void addIcon(Str iconName, float iconScale)
		{
			myIcon = MeshAnimatorClass.build(iconName);
			myIcon.TransformDataComponent.SetScale(iconScale, iconScale);
			myIcon.TransformDataComponent.ApplyChanges();
			myIconContainer.addChild(myIcon, new Vector3(0, 0, -0.001f));
		}

		/// <summary>
		/// Clears the role and both counts only; the icon, the text and the buttons keep their
		/// state until the next initialize.
		/// </summary>
		public void resetData()
		{
			myWorkerRole = Str.Empty;
			mySelectedWorkersCount = 0;
			myMaxWorkerCount = 0;
		}

		/// <summary>
		/// Leaves the control disabled for an empty role or for zero available workers. The
		/// selected count is not reset here; resetData sets it to 0.
		/// </summary>
		public void initialize(Str workerRole, float iconScale)
		{
			if (Str.isNullOrEmpty(workerRole))
			{
				enableControl(false);
				return;
			}

			myWorkerRole = workerRole;

			myMaxWorkerCount = LogicHelper.getAvailableWorkersCount(myWorkerRole);
			if (myMaxWorkerCount == 0)
			{
				GameContext.GetLogger(LogLevel.debug)?.Log($"Рабочий: {myWorkerRole} для автомисии не куплен");
				enableControl(false);
				return;
			}

			// The icon is set before enableControl so that the icon it activates is the new one.
			setWorkerIcon(iconScale);

			enableControl(true);

			setCountText();
		}

		private void setCountText()
		{
			string countText = StringUtils.createString(mySelectedWorkersCount.ToString(), "/", myMaxWorkerCount.ToString());
			myCountText.setText(countText);
			layoutPreservingPosition();
		}

		/// <summary>
		/// Example with a maximum of 3: at 2 a click raises the count to 3, disables increment,
		/// enables decrement and sends +1. At 3 a click changes nothing and sends nothing.
		/// </summary>
		private void incWorkerCount()
		{
			if (mySelectedWorkersCount < myMaxWorkerCount)
			{
				mySelectedWorkersCount++;
				setCountText();
				if (mySelectedWorkersCount == myMaxWorkerCount)
				{
					myIncButton.setButtonEnabled(false);
				}

				myDecButton.setButtonEnabled(true);

				onClickDelegate(1);
			}
		}

		/// <summary>
		/// Mirrors incWorkerCount: from 1 a click gives 0, disables decrement and sends -1; at 0
		/// nothing happens.
		/// </summary>
		private void decWorkerCount()
		{
			if (mySelectedWorkersCount > 0)
			{
				mySelectedWorkersCount--;
				setCountText();
				if (mySelectedWorkersCount == 0)
				{
					myDecButton.setButtonEnabled(false);
				}

				myIncButton.setButtonEnabled(true);

				onClickDelegate(-1);
			}
		}

		/// <summary>
		/// Устанавливает делегат, который вызывается каждый раз при нажатии кнопки «+» или кнопки «-»
		/// (увеличивается или уменьшается <see cref="SelectedWorkersCount"/> )
		/// </summary>
		public void setOnClickDelegate(ValueCallback<int> voidDelegate)
		{
			// The callback is invoked directly on each change, so it must not be null; the field
			// starts as a no-op.
			onClickDelegate = voidDelegate;
		}

		/// <summary>
		/// Enabling starts with increment on and decrement off, which matches a count of 0, and
		/// attaches the click listeners. Disabling turns both buttons off, hides the icon and text,
		/// and removes the listeners. Both paths set HSBA, which updateShader then applies.
		/// </summary>
		private void enableControl(bool isEnable)
		{
			isControlEnabled = isEnable;
			if (isEnable)
			{
				HSBA = RendererHolder.DefaultHSBA;

				if (myIcon != null)
				{
					myIcon.setActive(true);
				}

				myCountText.setActive(true);

				myIncButton.setButtonEnabled(true);
				myDecButton.setButtonEnabled(false);

				myIncButton.setBubbleListener(EventDispatcher._leftClickEvent, click => incWorkerCount());
				myDecButton.setBubbleListener(EventDispatcher._leftClickEvent, click => decWorkerCount());
			}
			else
			{
				myIncButton.setButtonEnabled(false);
				myDecButton.setButtonEnabled(false);

				HSBA = new Vector4(0, 0, 0, 0.5f);

				if (myIcon != null)
				{
					myIcon.setActive(false);
				}

				myCountText.setActive(false);

				myIncButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
				myDecButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
			}

			updateShader();
		}

		/// <summary>
		/// Enabling is skipped when the count already equals the maximum, so the button cannot come
		/// back on at the limit. Disabling also removes its click listener.
		/// </summary>
		public void enableIncButton(bool isEnable)
		{
			if (!isControlEnabled)
			{
				return;
			}

			if (isEnable)
			{
				if (mySelectedWorkersCount != myMaxWorkerCount)
				{
					myIncButton.setButtonEnabled(true);
					myIncButton.setBubbleListener(EventDispatcher._leftClickEvent, click => incWorkerCount());
				}
			}
			else
			{
				myIncButton.setButtonEnabled(false);
				myIncButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
			}
		}

		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			serializer.add("workerRole", myWorkerRole);
		}

		public override void unSerializeExtra(JsonSerializer serializer)
		{
			_unSerializeImpl(serializer);
			myWorkerRole = serializer.getStr("workerRole");
		}
	}
}
