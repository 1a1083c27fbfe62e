/*
 * Parses the item catalogue from a JSON resource synchronously in Awake: items first, then item
 * sets, because each ItemSet's constructor collects its members by scanning the already-built
 * items for a matching set name. Each Item reads its display strings, sale stats, type, market
 * rules and optional usage block, filling defaults where values are missing, and loads its icon
 * sprite lazily. An item finds its set on each request through the owner's set dictionary, while a
 * set keeps a snapshot list of its items. ItemSet answers whether a purpose and a journey's tags
 * match its conditions, and ItemUtils totals item sizes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameData;
using GameData.Clues;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;
using Utils.Profiling;
using Resource = Utils.Resource;

namespace GameResources.Items
{
	public class Item: IItem
	{
		const string kItemIconsFolder = "Items";
		
		ItemData _owner;
		string _name;
		string _displayName;
		string _shortDisplayName;
		string _clueDisplayName;
		string _descriptionOfItem;
		string _article;
		bool _isPlural;
		IItemSaleStats _stats;
		ItemType _type;
		
		Sprite _icon;
		
		string _timetableRegionText;
		int _inLondonMarketOnPlaythrough;
		
		HashSet<string> _purchaseContinents;
		ReadOnlyCollection<string> _hardCodedPurchaseMarkets;
		ReadOnlyCollection<string> _hardCodedSaleMarkets;
		string _nameOfSet;
		
		bool _canBeUsed;
		bool _isConsumedByNPC;
		string _necessaryCondition;
		
		ReadOnlyCollection<string> _npcTypes;
		string _dialogueToUseWithNPC;
		
		int _healthBoostInConversationWithFogg;
		
		public IItemData owner { get { return _owner; } }
		public string name { get { return _name; } }
		public string displayName { get { return _displayName; } }
		public string clueDisplayName { get { return _clueDisplayName; } }
		/// <summary>
		/// Returns the internal key name; the descriptive text is exposed through
		/// displayDescription.
		/// </summary>
		public string description { get { return name; } }
		public string displayDescription { get { return descriptionOfItem; } }
		
		public string descriptionOfItem { get { return _descriptionOfItem; } }
		public string shortDisplayName { get { return _shortDisplayName; } }
		public string article { get { return _article; } }
		public bool isPlural { get { return _isPlural; } }
		public IItemSaleStats stats { get { return _stats; } }
		
		public ItemType type { get { return _type; } }
		
		public string iconPath { get { return Resource.PathCombine(kItemIconsFolder, name + "@2x"); } }
		public Sprite icon
		{ 
			get 
			{ 
				// The loaded sprite is cached; while Resources.Load returns null the load is
				// repeated on each access.
				if(_icon == null)
				{
					_icon = LoadIcon();	
				}
				
				return _icon;
			} 
		}
		
		/// <summary>
		/// Precious, Story and Timetable items count as unique; all other types do not.
		/// </summary>
		public bool uniqueItem { get { return type == ItemType.Precious || type == ItemType.Story || type == ItemType.Timetable; }}
		
		public string timetableRegionText { get { return _timetableRegionText; } }
		
		public int inLondonMarketOnPlaythrough { get { return _inLondonMarketOnPlaythrough; } }
		/// <summary>
		/// -1 marks an item that appears in the London market on every playthrough.
		/// </summary>
		public bool inLondonMarketOnAllPlaythroughs { get { return inLondonMarketOnPlaythrough == -1; } }
		
		public bool CanBePurchasedInContinent(string continent)
		{
			// A null continent set means no restriction, so every continent accepts the item.
			return _purchaseContinents == null || _purchaseContinents.Contains(continent);
		}
		
		public ReadOnlyCollection<string> hardCodedPurchaseMarkets { get { return _hardCodedPurchaseMarkets; } }
		public ReadOnlyCollection<string> hardCodedSaleMarkets { get { return _hardCodedSaleMarkets; } }
		
		public IItemSet set { get { return _owner.FindItemSetForItem(this); } }
		public string nameOfSet { get { return _nameOfSet; } }
		
		public bool canBeUsed { get { return _canBeUsed; } }
		public ReadOnlyCollection<string> npcTypes { get { return _npcTypes; } }
		public string dialogueToUseWithNPC { get { return _dialogueToUseWithNPC; } }
		
		public int healthBoostInConversationWithFogg { get { return _healthBoostInConversationWithFogg; } }
		
		/// <summary>
		/// Requires npcTypes, which is only set when the usage block has an npc entry; otherwise
		/// the HashSet constructor receives null and throws. Example: npcTypes ["sailor","priest"]
		/// against tags ["priest"] leaves one shared tag and returns true.
		/// </summary>
		public bool DoesItemWorkOnCharacterWithCharacteristics(ReadOnlyCollection<string> tags)
		{	
			var tagsAsSet = new HashSet<string>(npcTypes);		//use sets for speed
			tagsAsSet.IntersectWith(tags);
			return tagsAsSet.Count > 0;
		}
		
		public bool isConsumedByNPC { get { return _isConsumedByNPC; } }
		
		public bool IsUseableOnJourney(IJourneyInfo journey)
		{
			// Checks run in order: unusable items fail, usable items without a condition pass, and
			// otherwise the journey's tags must contain the condition string.
			if (!canBeUsed)
			{
				return false;
			}
			
			if (_necessaryCondition == null)
			{
				return true;
			}
			
			if (journey.info.tags.Contains(_necessaryCondition))
			{
				return true;
			}
			
			return false;
		}
		
		public string SaleMarketForItem(string purchaseCityName)
		{
			string answer = null;

			return answer;
		}
		
		/// <summary>
		/// Missing values get defaults: the short name falls back to the display name, the article
		/// to "a", and an unparsable type to Social.
		/// </summary>
		public Item(ItemData owner, string name, JToken itemData)
		{ 
			_owner = owner;
			_name = name;
			
			_displayName = itemData.ChildAsObject<string>("name");
			
			_shortDisplayName = itemData.ChildAsObject<string>("shortName");
			if(_shortDisplayName == null) { _shortDisplayName = displayName; }
			
			_clueDisplayName = itemData.ChildAsObject<string>("pluralisedDescriptor");
			_descriptionOfItem = itemData.ChildAsObject<string>("description");
			
			string article = itemData.ChildAsObject<string>("article");
			_article = article != null ? article : "a";
			
			_isPlural = itemData.ChildAsObject<bool>("isPlural");
			
			_stats = new ItemSaleStats(this, itemData["stats"]);
			_type = GetTypeFromTypeString(itemData.ChildAsObject<string>("itemType"));
			
			_timetableRegionText = itemData.ChildAsObject<string>("regionText");
			
			_inLondonMarketOnPlaythrough = itemData.ChildAsObject<int>("inLondonOnPlaythrough");
			
			var continents = itemData.ChildAsObject<List<string>>("continents");
			// Continent and market lists stay null when absent, which CanBePurchasedInContinent
			// treats as unrestricted.
			_purchaseContinents = continents != null ? new HashSet<string>(continents) : null;
			
			var purchaseMarkets = itemData.ChildAsObject<List<string>>("purchaseMarkets");
			_hardCodedPurchaseMarkets = purchaseMarkets != null ? purchaseMarkets.AsReadOnly() : null;
			
			var saleMarkets = itemData.ChildAsObject<List<string>>("saleMarkets");
			_hardCodedSaleMarkets = saleMarkets != null ? saleMarkets.AsReadOnly() : null;
			
			_nameOfSet = itemData.ChildAsObject<string>("partOfSet");
			
			JToken usageData = itemData["usage"];
			// Any usage block makes the item usable; it is consumed by an NPC unless nonConsumable
			// is true.
			if (usageData != null)
			{
				_canBeUsed = true;
				_isConsumedByNPC = !usageData.ChildAsObject<bool>("nonConsumable");
				_necessaryCondition = usageData.ChildAsObject<string>("condition");
				
				var npcData = usageData["npc"];
				if (npcData != null)
				{
					// An npc block must carry an npcTypes list, since the result is wrapped
					// without a null check.
					_npcTypes = npcData.ChildAsObject<List<string>>("npcTypes").AsReadOnly();
					_dialogueToUseWithNPC = npcData.ChildAsObject<string>("dialogue");
					
					if(_dialogueToUseWithNPC == null)
					{
						// {0} is a composite format placeholder for the caller to fill.
						_dialogueToUseWithNPC = "Can I offer you something, {0}?";
					}
				}
				
				var foggData = usageData["fogg"];
				if(foggData != null)
				{
					// Only items with a fogg entry get a health boost; others keep zero.
					_healthBoostInConversationWithFogg = foggData.ChildAsObject<int>("healthBoost");
				}
			}
		}
		
		ItemType GetTypeFromTypeString(string typeString)
		{
			// A null or unrecognised type string maps to Social.
			ItemType type;
			if (Utils.Enum.TryParseEnum<ItemType>(typeString, out type))
			{
				return type;
			}
			return ItemType.Social;
		}

		Sprite LoadIcon()
		{
			Sprite answer = Resources.Load<Sprite>(iconPath);
			return answer;
		}
	}

    public class ItemData: MonoBehaviour, IItemData
	{
		public IMapDataContainer _mapData;
		
		const string kItemDataResourceLocation = "Imported/GameData/itemsdata";
		
		Dictionary<string, IItem> _items;
		Dictionary<string, IItemSet> _itemSets;

		/// <summary>
		/// Reads and writes the Result of the container field, so that field must be assigned
		/// before mapData is used.
		/// </summary>
		public IMapData mapData
		{
			get
			{
				return _mapData.Result;
			}
			set
			{
				_mapData.Result = value;
			}
		}
		
		public Utils.ReadOnlyDictionary<string, IItem> items { get { return _items.AsReadOnly(); } }
		public Utils.ReadOnlyDictionary<string, IItemSet> itemSets { get { return _itemSets.AsReadOnly(); } }
		
		public void Awake()
		{
			var _ = new Timer();

			var rootData = JSON.Deserialise(Resources.Load<TextAsset> (kItemDataResourceLocation).text);

			// Items must be read before sets: ItemSet's constructor calls FindItemsInSet, which
			// scans items.
			_items = ReadItems(rootData ["items"]);
			_itemSets = ReadItemSets(rootData ["sets"]);
		}
		
		/// <summary>
		/// A linear scan over all items, comparing each item's set name with the set's name.
		/// </summary>
		public List<IItem> FindItemsInSet(IItemSet itemSet)
		{
			var nameOfSet = itemSet.name;
			
			var answer = new List<IItem>();
			foreach(var item in items.Values)
			{
				if(item.nameOfSet == nameOfSet)
				{
					answer.Add(item);
				}
			}
			return answer;
		}
		
		public IItemSet FindItemSetForItem(IItem item)
		{
			return itemSets.GetOrDefault(item.nameOfSet);
		}

		Dictionary<string, IItem> ReadItems(JToken itemsData)
		{
			var answer = new Dictionary<string, IItem>();
			
			foreach(var kvp in (JObject) itemsData)
			{
				var itemName = kvp.Key;
				var itemData = kvp.Value;
				
				var item = new Item(this, itemName, itemData);
				answer[itemName] = item;
			}
			
			return answer;
		}
		
		Dictionary<string, IItemSet> ReadItemSets(JToken itemSetsData)
		{
			var answer = new Dictionary<string, IItemSet>();
			
			foreach(var kvp in (JObject) itemSetsData)
			{
				var itemSetName = kvp.Key;
				var itemSetData = kvp.Value;
				
				var itemSet = new ItemSet(this, itemSetName, itemSetData);
				answer[itemSetName] = itemSet;
			}
			
			return answer;
		}
	}
	
	public class ItemSaleStats : IItemSaleStats
	{
		IItem _owner;
		MoneyValue _basePrice;
		int _baseQuantity;
		int _size;
		
		public IItem owner { get { return _owner; } }
		public MoneyValue basePrice { get { return _basePrice; } }
		public int baseQuantity { get { return _baseQuantity; } }
		public int size { get { return _size; } }
		
		public ItemSaleStats(IItem owner, JToken statsData)
		{
			_owner = owner;
			// The stored figure is in pence, so a basePrice of 250 becomes a MoneyValue of 250
			// pence.
			_basePrice = MoneyValue.ForPence(statsData.ChildAsObject<int>("basePrice"));
			_baseQuantity = statsData.ChildAsObject<int>("baseQuantity");
			_size = statsData.ChildAsObject<int>("size");
		}
	}
	
    public class ItemSet : IItemSet
    {
		ItemData _owner;
		string _name;
		string _displayName;
		
		string _descriptionOfSet;
		
		ReadOnlyCollection<IItem> _items;
		
		bool _doesAffectHealth;
		bool _doesAffectBribe;
		
		List<string> _bribeConditions;
		List<string> _healthConditions;
		
		int _scaleOfHealthEffect;
	
		public IItemData owner { get { return _owner; } }
		public string name { get { return _name; } }
		public string displayName { get { return _displayName; } }
		
		public ReadOnlyCollection<IItem> items { get { return _items; } }
		public string descriptionOfSet { get { return _descriptionOfSet; } }
		
		/// <summary>
		/// The first listed condition is treated as the primary one; null when the set has no such
		/// block.
		/// </summary>
		public string conditionWithPrimaryBribeEffect { get { return _bribeConditions == null ? null : _bribeConditions[0]; } }
		public string conditionWithPrimaryHealthEffect { get { return _healthConditions == null ? null : _healthConditions[0]; } }
		
		public int scaleOfEffect { get { return _scaleOfHealthEffect; } }
		
		/// <summary>
		/// True when the journey shares at least one tag with the purpose's condition list, e.g.
		/// tags {"desert","hot"} with health conditions ["hot"] give true; a purpose with no list,
		/// including any purpose other than Bribe or Health, gives false.
		/// </summary>
		public bool ValidForJourneyAndPurpose(IJourneyInfo journey, ItemPurpose purpose)
		{
			var journeyTags = new HashSet<string>(journey.info.tags);		// use hash sets for speed
			
			List<string> conditions = null;
			switch (purpose)
			{
				case ItemPurpose.Bribe: 	conditions = _bribeConditions; break;
				case ItemPurpose.Health: 	conditions = _healthConditions; break;
			}
			
			if (conditions == null)
			{
				return false;
			}
			journeyTags.IntersectWith(conditions);		// get a intersection of the atgs with the filters
			
			return journeyTags.Count > 0;
		}
		
		/// <summary>
		/// Uses only the set's flags from the data, independent of any journey conditions.
		/// </summary>
		public bool ValidForPurpose(ItemPurpose purpose)
		{
			switch(purpose)
			{
				case ItemPurpose.Health:	return _doesAffectHealth;
				case ItemPurpose.Bribe:		return _doesAffectBribe;
			}
			
			return false;
		}
		
        public ItemSet(ItemData owner, string name, JToken itemSetData)
		{
			_owner = owner;
			_name = name;
			
			_displayName = itemSetData.ChildAsObject<string>("setDisplayName");
			_descriptionOfSet = itemSetData.ChildAsObject<string>("descriptionOfSet");
			
			
			_doesAffectHealth = itemSetData.ChildAsObject<bool>("effectHealth");
			_doesAffectBribe = itemSetData.ChildAsObject<bool>("effectBribes");
			
			var bribeData = itemSetData["bribeBoostOnJourneys"];
			if(bribeData != null)
			{
				_bribeConditions = bribeData.ChildAsObject<List<string>>("condition");
			}
			
			var healthData = itemSetData["healthBoostOnJourneys"];
			if(healthData != null)
			{
				_healthConditions = healthData.ChildAsObject<List<string>>("condition");
				// scaleOfEffect is read only from the health block, so sets without one report
				// zero.
				_scaleOfHealthEffect = healthData.ChildAsObject<int>("scaleOfEffect");
			}
			
			
			// Captures the items present at construction time as a separate list.
			_items = owner.FindItemsInSet(this).AsReadOnly();
		}
    }

    public static class ItemUtils
    {
        /// <summary>
        /// Adds stats.size over the collection; an empty collection gives 0, and sizes 2 and 3 give
        /// 5.
        /// </summary>
        public static int SumOfSizesOf<ItemT>(ICollection<ItemT> items) where ItemT : IItem
        {
			int answer = 0;
			
			foreach(var itemT in items)
			{
				IItem item = itemT;
				answer += item.stats.size;
			}
			
			return answer;
        }
	}
}
