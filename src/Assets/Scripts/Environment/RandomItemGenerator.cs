/*
 * Picks a random item prefab in two steps: a weighted roll over three rarity tiers using table,
 * then a uniform pick within the chosen tier's list. Multiplayer (MP) and single player (SP) have
 * separate lists and method pairs that follow the same logic. table must hold at least three
 * entries. Each tier list that can be chosen must be non-empty, since Random.Range(0, 0) returns 0
 * and indexing an empty list throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomItemGenerator : MonoBehaviour
{

	public int[] table = new int[] { 60, 30, 20 }; //Rarity table, zerothtier = 60, firstTier = 30, secondTier = 20


	[Header("Multiplayer items")]
	public List<GameObject> zerothTierItemsMP = new List<GameObject>();
	public List<GameObject> firstTierItemsMP = new List<GameObject>();
	public List<GameObject> secondTierItemsMP = new List<GameObject>();

	[Header("Singleplayer items")]
	public List<GameObject> zerothTierItemsSP = new List<GameObject>();
	public List<GameObject> firstTierItemsSP = new List<GameObject>();
	public List<GameObject> secondTierItemsSP = new List<GameObject>();

	public GameObject GetRandomMPItem()
	{

		// Integer Random.Range excludes its max, so the roll is 1..sum, which is 1..110 with
		// 60/30/20. Each failed tier subtracts its weight before the next is tested: 75 → 15 ≤ 30
		// gives tier 1, and 100 → 40 → 10 ≤ 20 gives tier 2. With positive weights the last check
		// always passes; the closing else falls back to tier 0.
		int rarity = Random.Range(1, table[0] + table[1] + table[2] + 1);
		int itemTier = 0;

		if (rarity <= table[0]) //Rarity check for zerothTier
		{
			itemTier = 0;
			return GetItemTierMP(itemTier);
		}
		else
		{
			if (rarity > table[0]) //Rarity check for zerothTier
			{
				rarity -= table[0];
			}
		}

		if (rarity <= table[1]) //Rarity check for firstTier
		{
			itemTier = 1;
			return GetItemTierMP(itemTier);
		}
		else
		{
			if (rarity > table[1]) //Rarity check for firstTier
			{
				rarity -= table[1];
			}
		}

		if (rarity <= table[2]) //Rarity check for secondTier
		{
			itemTier = 2;
			return GetItemTierMP(itemTier);
		}
		else
			return GetItemTierMP(itemTier);
	}

	GameObject GetItemTierMP(int itemTier)
	{

		GameObject gObject = null;
		int index = 0;

		if (itemTier == 0)//Rarity check for zerothTier
		{
			// Uniform pick, so every item in the tier is equally likely; an itemTier outside 0–2
			// returns null.
			index = Random.Range(0, zerothTierItemsMP.Count - 0);
			gObject = zerothTierItemsMP[index];
		}
		else if (itemTier == 1)
		{
			index = Random.Range(0, firstTierItemsMP.Count - 0);
			gObject = firstTierItemsMP[index];
		}
		else if (itemTier == 2)
		{
			index = Random.Range(0, secondTierItemsMP.Count - 0);
			gObject = secondTierItemsMP[index];
		}

		return gObject;
	}



	public GameObject GetRandomSPItem()
	{

		// Same weighted roll as GetRandomMPItem, applied to the SP lists.
		int rarity = Random.Range(1, table[0] + table[1] + table[2] + 1);
		int itemTier = 0;

		if (rarity <= table[0]) //Rarity check for zerothTier
		{
			itemTier = 0;
			return GetItemTierSP(itemTier);
		}
		else
		{
			if (rarity > table[0]) //Rarity check for zerothTier
			{
				rarity -= table[0];
			}
		}

		if (rarity <= table[1]) //Rarity check for firstTier
		{
			itemTier = 1;
			return GetItemTierSP(itemTier);
		}
		else
		{
			if (rarity > table[1]) //Rarity check for firstTier
			{
				rarity -= table[1];
			}
		}

		if (rarity <= table[2]) //Rarity check for secondTier
		{
			itemTier = 2;
			return GetItemTierSP(itemTier);
		}
		else
			return GetItemTierSP(itemTier);
	}

	GameObject GetItemTierSP(int itemTier)
	{

		GameObject gObject = null;
		int index = 0;

		if (itemTier == 0)//Rarity check for zerothTier
		{
			index = Random.Range(0, zerothTierItemsSP.Count - 0);
			gObject = zerothTierItemsSP[index];
		}
		else if (itemTier == 1)
		{
			index = Random.Range(0, firstTierItemsSP.Count - 0);
			gObject = firstTierItemsSP[index];
		}
		else if (itemTier == 2)
		{
			index = Random.Range(0, secondTierItemsSP.Count - 0);
			gObject = secondTierItemsSP[index];
		}

		return gObject;
	}

}
