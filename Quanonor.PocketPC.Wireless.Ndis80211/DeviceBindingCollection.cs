using System;
using System.Collections;

namespace Quanonor.PocketPC.Wireless.Ndis80211
{
	public class DeviceBindingCollection: CollectionBase, IList, ICollection, IEnumerable
	{
		public DeviceBindingCollection(): base()
		{
		}

		public void Add(DeviceBinding binding) 
		{
			List.Add(binding);

		}

		public bool Contains(DeviceBinding binding) 
		{
			return List.Contains(binding);		
		}

		public void CopyTo(DeviceBinding[] array, int index) 
		{
			((ICollection)this).CopyTo(array, index);
		}

		// Explicitly implement the CollectionBase.CopyTo method. List is this collection, so the
		// copy comes from InnerList.
		void ICollection.CopyTo( System.Array array, int index ) 
		{
			InnerList.CopyTo(array, index);
		}

		public int IndexOf(DeviceBinding binding ) 
		{
			return ((IList)this).IndexOf(binding);
		}

		// Explicitly implement the CollectionBase.IndexOf method.
		int IList.IndexOf( object value ) 
		{
			// Returns -1 when the value is absent.
			return List.IndexOf(value);
		}

		public void Insert(int index, DeviceBinding binding) 
		{
			((IList)this).Insert(index, binding);
		}

		// Explicitly implement the CollectionBase.Insert method.
		void IList.Insert(int index, object value) 
		{
			List.Insert(index, value);
		}

		public void Remove(DeviceBinding binding) {
			// CollectionBase throws ArgumentException when the binding is not in the list.
			List.Remove(binding);
		}

		public DeviceBinding this[int index] {
			get { 
				// Every stored item has passed OnValidate, so the cast always succeeds. There is
				// no setter here, so replacing an entry has to go through IList.
				return List[index] as DeviceBinding;
			}
		}

		protected override void OnInsert(int index, object value) {
			// Make sure the value is a DeviceBinding.
			if (value != null && !(value is DeviceBinding))
			{
				throw new ArgumentException("value must be of type DeviceBinding", "value");
			}

			base.OnInsert (index, value);
		}

		protected override void OnRemove(int index, object value) {
			// Make sure the value is a DeviceBinding.
			if (value != null && !(value is DeviceBinding))
			{
				throw new ArgumentException("value must be of type DeviceBinding", "value");
			}

			base.OnRemove (index, value);
		}

		protected override void OnSet(int index, object oldValue, object newValue) {
			// Make sure the value is a DeviceBinding.
			if (oldValue != null && !(oldValue is DeviceBinding))
			{
				throw new ArgumentException("oldValue must be of type DeviceBinding", "oldValue");
			}
			// Make sure the value is a DeviceBinding.
			if (newValue != null && !(newValue is DeviceBinding))
			{
				throw new ArgumentException("newValue must be of type DeviceBinding", "newValue");
			}

			base.OnSet (index, oldValue, newValue);
		}

		/// <summary>
		/// CollectionBase calls this before every insert, remove and set made through List, so a
		/// value of the wrong type is rejected here first. base.OnValidate then rejects null with
		/// ArgumentNullException.
		/// </summary>
		protected override void OnValidate(object value) {
			// Make sure the value is a DeviceBinding.
			if (value != null && !(value is DeviceBinding))
			{
				throw new ArgumentException("value must be of type DeviceBinding", "value");
			}

			base.OnValidate (value);
		}
	}
}
