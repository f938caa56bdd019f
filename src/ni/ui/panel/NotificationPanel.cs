/*
 * Builds one shared notification panel on first request and keeps its visibility in step with
 * tutorial fog screens and dialogs. It hides while either is open and reappears when they close.
 */
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game;
using ni.game.tutorial;
using ni.ui.levelui;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.panel {
	public abstract class NotificationPanelClass {
		private static NotificationPanel windowInstance;

		public static NotificationPanel getInstance() {
			if (windowInstance == null)
			{
				// Created from the JSON resource, parked and placed at the bottom left only once;
				// later calls return the same object.
				windowInstance = AnimatorRegistry.createFromJson<NotificationPanel>(Str.create("notification.windows.container"));
				WindowManager.park(windowInstance, new Vector3(0, 0, 499.5f));
				LevelUIBase.placeWindowAtLeftBot(windowInstance,0.48f,1.6f);
			}

			return windowInstance;
		}
	}

	public class NotificationPanel : MeshAnimator {
		private NotificationWindowContainer myNotificationWindowsContainer;
		public NotificationWindowContainer NotificationContainer => myNotificationWindowsContainer;

		public override void onObjectCreated() {
			base.onObjectCreated();
			myNotificationWindowsContainer =
				this.findChildByNameAndTypeDeep<NotificationWindowContainer>("notificationWindowContainer");
			
			listenEvents((TutorialOpenFogScreenEvent evt) => { setActive(false); });

			listenEvents((TutorialCloseFogScreenEvent evt) => { setActive(true); });

			// A closing dialog must not reveal the panel while a tutorial fog screen is still
			// open.
			listenEvents((DialogClosedEvent evt) => {
				if (!TutorialManager.isFogScreenOpened())
				{
					setActive(true);
				}
			});
			listenEvents((DialogOpenedEvent evt) => {
				setActive(false);
			});
		}
	}
}
