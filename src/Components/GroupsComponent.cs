/*
 * Records the groups the owning entity belongs to as an ordered list of long ids, and ties each
 * membership to the lifetime of the entity's mesh animator: AddGroup installs a destroy handler
 * that unregisters the entity from that group. Reset clears the ids, and serialize writes them as
 * one comma-separated string.
 */
using Animation2;
using Collections;
using Core;
using ni.events;
using ni.serialization;
using System.Collections.Generic;

namespace Components {
    public class GroupsComponent : ComponentKey {
        private readonly ItemList<long> _groupsId = new ItemList<long>(8);

        public static readonly int index = TypeRegistry.Get(typeof(GroupsComponent)).GetIndex();

        public ItemList<long> GetGroups() {
            return _groupsId;
        }

        override public void Reset() {
            _groupsId.Clear();
        }

        public override void serialize(JsonSerializer js) {
            base.serialize(js);

            if (_groupsId.GetCount() > 0) {
                // For ids 3 and 7 this writes "3,7"; an empty list writes no key.
                js.add("groups", string.Join<long>(",", (IEnumerable<long>)_groupsId.GetItems()));
            }
        }

        public void RemoveLastGroup() {
            if (_groupsId.GetCount() > 0) {
                _groupsId.RemoveAt(_groupsId.GetCount() - 1);
            }
        }

        public void AddGroup(long groupId) {
            _groupsId.Add(groupId);
            // Needs a MeshAnimatorComponent with an animator on the owner. Each call adds one
            // handler, and the handler checks GetOwner again because the component can have no
            // owner by the time the animator is destroyed.
            GetOwner().Get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().addDestroyHandler(new HookHandler(delegate () {
                if (GetOwner() != null) {
                    GroupRegistry.UnregisterEntity(groupId, GetOwner().GetEntity());
                }
            }), null);
        }

        public long PopGroup() {
            // Reads the most recent id without removing it; RemoveLastGroup does the removal.
            return _groupsId.GetAt(_groupsId.GetCount() - 1);
        }

        public int GetGroupCount() {
            return _groupsId.GetCount();
        }
    }
}
