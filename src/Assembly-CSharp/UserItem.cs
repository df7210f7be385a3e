/// <summary>
/// Item stack whose constructor copies one id into both id and item_id, and whose Configuration
/// looks up the item by that id.
/// </summary>
[System.Serializable]
public class UserItem : ItemWithCount
	{
		public int lastOrderIdWithItem;

		public UserItem (int id, int count)
		{
			this.id = id;
			this.item_id = id;
			this.item_count = count;
		}

		public ItemConfiguration Configuration {
			get {
				return GameConfiguration.GetItem (this.id);
			}
		}
	}
