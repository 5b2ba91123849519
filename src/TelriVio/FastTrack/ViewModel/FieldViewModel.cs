/*
 * Wraps a SQLField for data binding and exposes its name, alias, type and load mode as properties
 * that raise change notifications. The type can be set through one FieldTypeWrapper choice or
 * through the IsCode, IsDesc and IsCube flags. Any setter that actually changes the stored type,
 * or for the wrapper the ROLAP flag, goes through FieldTypeChanged. FieldTypeChanged resets Mode
 * to a default for the new type and refreshes every property derived from the type. Reads and
 * writes go straight to the wrapped field, so that object holds all the state.
 */
using System;
using BoardSharedStructures.FastTrack;
using TelriVio.ViewModelUtils;
using BoardUtilities.Globalization;

namespace TelriVio.FastTrack.ViewModel
{
	public class FieldViewModel : BoardViewModelBase
	{
		#region Properties And Fields

		#region Class Properties

		public SQLField Field { get; private set; }

		#region Field Properties

		public string FieldName
		{
			get
			{
				return Field.FieldName;
			}
			set
			{
				Field.FieldName = value;
				RaisePropertyChanged("FieldName");
			}
		}

		public FieldTypeWrapper FieldTypeWrapper
		{
			get
			{
				// A Cube field with IsRolap set reads as CubeROLAP. Any FieldType other than Desc,
				// Cube or Ignore reads as Code.
				switch (Field.FieldType)
				{
					case FieldType.Desc:
						return FieldTypeWrapper.Desc;
					case FieldType.Cube:
						return IsRolap ? FieldTypeWrapper.CubeROLAP : FieldTypeWrapper.Cube;
					case FieldType.Ignore:
						return FieldTypeWrapper.Ignore;
					default:
						return FieldTypeWrapper.Code;
				}
			}

			set
			{
				var oldFt = Field.FieldType;
				var oldRolap = Field.IsRolap;

				// IsRolap is cleared first so that only the CubeROLAP choice leaves it set. Going
				// from CubeROLAP to Cube therefore changes only the flag.
				IsRolap = false;

				switch (value)
				{
					case FieldTypeWrapper.Code:
						Field.FieldType = FieldType.Code;
						break;
					case FieldTypeWrapper.Desc:
						Field.FieldType = FieldType.Desc;
						break;
					case FieldTypeWrapper.Cube:
						Field.FieldType = FieldType.Cube;
						break;
					case FieldTypeWrapper.CubeROLAP:
						IsRolap = true;
						Field.FieldType = FieldType.Cube;
						break;
					case FieldTypeWrapper.Ignore:
						Field.FieldType = FieldType.Ignore;
						break;
				}

				// Both saved values are compared, so Cube to CubeROLAP still triggers
				// FieldTypeChanged even though FieldType stays Cube.
				if (Field.FieldType != oldFt || Field.IsRolap != oldRolap)
				{
					FieldTypeChanged();
				}
			}
		}

		public string AsName
		{
			get
			{
				return Field.AsName;
			}

			set
			{
				// A null alias is ignored and the old one is kept. Other values are stored
				// trimmed, so " Sales " becomes "Sales".
				if (value != null)
				{
					Field.AsName = value.Trim();
					RaisePropertyChanged("AsName");
				}
			}
		}

		public bool AsNameIsEnabled
		{
			get
			{
				return FieldTypeWrapper != FieldTypeWrapper.Ignore;
			}
		}

		public bool IsCode
		{
			get
			{
				return Field.FieldType == FieldType.Code ;
			}
			set
			{
				var old = Field.FieldType;
				// Clearing the flag sets Ignore whatever the current type is. For example, setting
				// IsCode false on a Desc field also makes it Ignore. IsDesc and IsCube below
				// behave the same way.
				Field.FieldType = value ? FieldType.Code : FieldType.Ignore;

				if (Field.FieldType != old)
				{
					FieldTypeChanged();
				}
			}
		}

		public bool IsDesc
		{
			get
			{
				return Field.FieldType == FieldType.Desc;
			}
			set
			{
				var old = Field.FieldType;
				Field.FieldType = value ? FieldType.Desc : FieldType.Ignore;

				if (Field.FieldType != old)
				{
					FieldTypeChanged();
				}
			}
		}

		public bool IsCube
		{
			get
			{
				return Field.FieldType == FieldType.Cube;
			}
			set
			{
				var old = Field.FieldType;
				Field.FieldType = value ? FieldType.Cube : FieldType.Ignore;

				if (Field.FieldType != old)
				{
					FieldTypeChanged();
				}
			}
		}

		public bool IsRolap
		{
			get
			{
				return Field.IsRolap;
			}
			set
			{
				Field.IsRolap = value;
				RaisePropertyChanged("IsRolap");
			}
		}

		public string ModeToString
		{
			get
			{
				// FieldMode.None and any unlisted mode both give an empty label.
				switch (Field.Mode)
				{
					case FieldMode.None:
						return string.Empty;
					case FieldMode.Auto:
						return Localize.Me("Auto");
					case FieldMode.Append:
						return Localize.Me("Append");
					case FieldMode.Replace:
						return Localize.Me("Replace");
					default:
						return string.Empty;
				}
			}
		}

		public FieldMode Mode
		{
			get
			{
				return Field.Mode;
			}

			set
			{
				Field.Mode = value;
				RaisePropertyChanged("Mode");
				// ModeToString is derived from Mode, so it is refreshed along with it.
				RaisePropertyChanged("ModeToString");
			}
		}

		#endregion
		#endregion
		#endregion

		#region Constructors

		public FieldViewModel(SQLField field)
		{
			Field = field;
		}

		#endregion

		#region Class Methods

		/// <summary>
		/// Code gets Auto, Desc and Cube get Replace, and anything else gets None. Any mode chosen
		/// before the type change is overwritten. The setters change Field directly, so each
		/// derived property is notified here.
		/// </summary>
		private void FieldTypeChanged()
		{
			if (IsCode)
			{
				Mode = FieldMode.Auto;
			}
			else if (IsDesc)
			{
				Mode = FieldMode.Replace;
			}
			else if (IsCube)
			{
				Mode = FieldMode.Replace;
			}
			else
			{
				Mode = FieldMode.None;
			}
			
			RaisePropertyChanged("IsCode");
			RaisePropertyChanged("IsDesc");
			RaisePropertyChanged("IsCube");
			RaisePropertyChanged("ModeToString");
			RaisePropertyChanged("FieldTypeWrapper");
			RaisePropertyChanged("AsNameIsEnabled");
		}

		#endregion

	}
}
