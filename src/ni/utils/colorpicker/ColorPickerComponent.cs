using UnityEngine;

namespace ni.utils.colorpicker
{
	/// <summary>
	/// Base of the parts of a colour picker (labels, sliders, swatches, the hex field). Each part
	/// works on the Picker above it: it sets itself up once when it wakes (OnInit), shows the
	/// picker's colour when it starts, is told of every later change (OnColorChanged, called by the
	/// picker) and lets go when destroyed (OnDeinit).
	/// </summary>
	public abstract class ColorPickerComponent : MonoBehaviour
	{
		private Picker picker;

		/// <summary>
		/// The picker on this object or the nearest one above it, looked up on first use.
		/// </summary>
		protected Picker Picker
		{
			get
			{
				if (picker == null)
				{
					picker = GetComponentInParent<Picker>();
				}
				return picker;
			}
		}

		public abstract void OnInit();

		public virtual void OnDeinit()
		{
		}

		public abstract void OnColorChanged();

		private void Awake()
		{
			OnInit();
		}

		private void Start()
		{
			OnColorChanged();
		}

		private void OnDestroy()
		{
			OnDeinit();
		}
	}
}
