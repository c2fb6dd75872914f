using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.Gameplay
{
	/// <summary>
	/// Base of every networked entity: an id, a name and a user id, kept as properties. Here the
	/// properties live on this object; subclasses store them elsewhere (room properties) by
	/// overriding GetProperty/SetProperty and report the changes through OnPropertiesUpdated.
	/// </summary>
	public class EntityBase : MonoBehaviour
	{
		public const string PROPKEY_Name = "nm";
		public const string PROPKEY_UserID = "uid";

		private readonly Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public virtual int ID { get; protected set; }

		public string Name
		{
			get
			{
				return GetProperty<string>(PROPKEY_Name);
			}
			set
			{
				SetProperty(PROPKEY_Name, value);
			}
		}

		public string UserID
		{
			get
			{
				return GetProperty<string>(PROPKEY_UserID);
			}
			set
			{
				SetProperty(PROPKEY_UserID, value);
			}
		}

		public virtual void Init()
		{
		}

		public virtual void Reset()
		{
		}

		public T GetProperty<T>(string key)
		{
			return GetProperty(key, default(T));
		}

		public virtual T GetProperty<T>(string key, T defaultvalue)
		{
			object value;
			if (mProperties.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return defaultvalue;
		}

		public virtual void SetProperty(string key, object value)
		{
			if (value == null)
			{
				mProperties.Remove(key);
			}
			else
			{
				mProperties[key] = value;
			}
			OnPropertiesUpdated(new Dictionary<string, object> { { key, value } });
		}

		protected virtual void OnPropertiesUpdated(Dictionary<string, object> properties)
		{
		}
	}
}
