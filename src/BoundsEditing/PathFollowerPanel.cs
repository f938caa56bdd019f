/*
 * Shows an entity's path-following state as eight text rows read from its PathFollowerComponent.
 * The rows are the finding process, the threshold index and the cost threshold for that index, the
 * following flag, the target place, the current checkpoint, and the checkpoint and path counts.
 * Two listeners keep the rows current. The one on the component updates only the finding process
 * row, and the one on the object returned by CreateEmptyPath rewrites the other seven. OnDestroyed
 * removes both.
 */
using ni.game.based;
using ni.game.based.text;
using ni.ui.alignment;
using ni.utils;
using ni.animation;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui;
using ni.game;
using App;
using ni.game.logic;
using Collections;

namespace BoundsEditing
{
	public class PathFollowerPanel : AnimatorPartsEditor.PolygonInfoPanel
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			myTitle.setTextAsIs("PathFollower");
			
			myComponent = myEntity.getComponent<global::Components.PathFollowerComponent>(global::Components.PathFollowerComponent.index);
			AddTextRow(BaseObject.strNormalFont, "FindingProcess = " + myComponent.GetFindingProcess().ToString(), out myFindingProcess);
			AddTextRow(BaseObject.strNormalFont, "ThresholdIndex = " + myComponent.GetThresholdIndex().ToString(), out myThresholdIndex);
			// The cost threshold is derived: SpotManager maps the component's threshold index to a
			// value, and OnPathChanged repeats the same mapping.
			AddTextRow(BaseObject.strNormalFont, "CostThreshold = " + SpotManager.getThresholdByIndex(myComponent.GetThresholdIndex()).ToString(), out myCostThreshold);
			AddTextRow(BaseObject.strNormalFont, "isFollowing = " + myComponent.GetIsFollowing().ToString(), out myIsFollowing);
			AddTextRow(BaseObject.strNormalFont, "TargetPlaceName = " + myComponent.GetTargetPlaceName(), out myTargetPlaceName);
			AddTextRow(BaseObject.strNormalFont, "CurrentCheckpoint = " + myComponent.GetCurrentCheckpointIndex().ToString(), out myCurrentCheckpoint);
			// The "Checkpoints" and "Path" rows show counts, not contents.
			AddTextRow(BaseObject.strNormalFont, "Checkpoints = " + myComponent.GetCheckpoints().GetCount().ToString(), out myCheckpointsCount);
			AddTextRow(BaseObject.strNormalFont, "Path = " + myComponent.GetPath().GetCount().ToString(), out myPathCount);
			myComponent.AddListener(this.OnFindingProcessChanged);
			// The path listener is registered on whatever CreateEmptyPath returns, and OnDestroyed
			// calls CreateEmptyPath again to remove it.
			myComponent.CreateEmptyPath().AddListener(this.OnPathChanged);
			addDestroyHandler(this.OnDestroyed, null);
			layout();
		}

		/// <summary>
		/// Rewrites every row except FindingProcess. Each label prefix matches the one used in
		/// onObjectCreated, so a row reads the same way before and after an update.
		/// </summary>
		private void OnPathChanged()
		{
			myThresholdIndex.setTextAsIs("ThresholdIndex = " + myComponent.GetThresholdIndex().ToString());
	        myCostThreshold.setTextAsIs("CostThreshold = " + SpotManager.getThresholdByIndex(myComponent.GetThresholdIndex()).ToString());
	        myIsFollowing.setTextAsIs("isFollowing = " + myComponent.GetIsFollowing().ToString());
	        myTargetPlaceName.setTextAsIs("TargetPlaceName = " + myComponent.GetTargetPlaceName());
	        myCurrentCheckpoint.setTextAsIs("CurrentCheckpoint = " + myComponent.GetCurrentCheckpointIndex().ToString());
			myCheckpointsCount.setTextAsIs("Checkpoints = " + myComponent.GetCheckpoints().GetCount().ToString());
			myPathCount.setTextAsIs("Path = " + myComponent.GetPath().GetCount().ToString());
			ReleaseBreakLock();
		}

		private void OnFindingProcessChanged()
		{
			myFindingProcess.setTextAsIs("FindingProcess = " + myComponent.GetFindingProcess().ToString());
			ReleaseBreakLock();
		}

		private void OnDestroyed()
		{
			myComponent.RemoveListener(this.OnFindingProcessChanged);
			myComponent.CreateEmptyPath().RemoveListener(this.OnPathChanged);
		}
	
		private global::Components.PathFollowerComponent myComponent;
		private TextObjectTMP myFindingProcess;
		private TextObjectTMP myThresholdIndex;
		private TextObjectTMP myCostThreshold;
		private TextObjectTMP myIsFollowing;
		private TextObjectTMP myTargetPlaceName;
		private TextObjectTMP myCurrentCheckpoint;
		private TextObjectTMP myCheckpointsCount;
		private TextObjectTMP myPathCount;
	}
}
