/*
 * Keeps a serialized list of Record counters keyed by identifier strings. addShopItem and
 * getShopItemCount build the key as "shopItemType_" plus the enum name; addNewRecord and
 * getRecordCount take the key directly. Each lookup scans from the end of the list and uses the
 * first match. A missing record reads as 0 and is created on the first add.
 */
using System.Collections.Generic;

public class PurchaseRecords{
	
	private List<Record> list;
	
	public PurchaseRecords()
	{

	}

	[JsonSerializable("recordList", JsonOption.Container, typeof(Record))]
	public List<Record> RecordList
	{
		// Created on first access, so the list is never null after this getter runs, even if
		// deserialization assigned null.
		get { 
			if(list == null)
			{
				list = new List<Record>();
			}
			return list; 
		}
		set { list = value; 
		}
	}
	
	public void addShopItem(ShopItemType type, int count)
	{
		string identifier = "shopItemType_" + type.ToString ();
		Record record = null;
		// Reading RecordList first guarantees that list is non-null before the loop indexes list
		// directly.
		for(int i = RecordList.Count-1; i >= 0; i--)
		{
			if(list[i].identifier == identifier)
			{
				record = list[i];
				break;
			}
		}
		if(record == null)
		{
			record = new Record();
			record.identifier = identifier;
			record.count = 0;
			list.Add(record);
		}
		record.count += count;
		// Counts never go below zero: a count of 3 plus -5 is stored as 0.
		if(record.count < 0)
			record.count = 0;
	}
	
	public int getShopItemCount(ShopItemType type)
	{
		string identifier = "shopItemType_" + type.ToString ();
		for(int i = RecordList.Count-1; i >= 0; i--)
		{
			if(list[i].identifier == identifier)
			{
				return list[i].count;
			}
		}
		return 0;
	}
	
	public void addNewRecord(string identifier) {

		Record record = null;
		for(int i = RecordList.Count-1; i >= 0; i--)
		{
			if(list[i].identifier == identifier)
			{
				record = list[i];
				break;
			}
		}
		if(record == null)
		{
			record = new Record();
			record.identifier = identifier;
			record.count = 0;
			list.Add(record);
		}
		// Unlike addShopItem, this always adds exactly one and has no lower bound.
		record.count ++;
	}
	
	public int getRecordCount(string identifier) {
		
		for(int i = RecordList.Count-1; i >= 0; i--)
		{
			if(list[i].identifier == identifier)
			{
				return list[i].count;
			}
		}
		return 0;
	}
}
