/*
 * Random-order helpers that return new lists, drawing items from random indexes and removing each
 * one as it is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class ShuffleUtil
{
	/// <summary>
	/// Returns start to start+len-1 in random order, so List(3, 4) gives some order of 3, 4, 5 and
	/// 6.
	/// </summary>
	public static List<int> List(int start, int len)
	{
		var result = new List<int>();
		var index = 0;

		var list = Enumerable.Range(start, len).ToList();

		while (list.Count > 0) 
		{
			index = UnityEngine.Random.Range(0, list.Count);
			result.Add(list[index]);
			list.RemoveAt(index);
		}		

		return result;
	}

	public static List<E> Sort<E>(List<E> inputList)
	{
		List<E> result = new List<E>();

		List<E> inputCopy = new List<E>(inputList);
		Random r = new Random();
		while (inputCopy.Count > 0)
		{
			int index = r.Next(0, inputCopy.Count);
			result.Add(inputCopy[index]);
			inputCopy.RemoveAt(index);
		}
		return result;
	}
	
	/// <summary>
	/// Shuffles all items, then keeps the first min(count, Count). A negative count throws.
	/// </summary>
	public static List<E> Range<E>(List<E> list, int count)
	{
		return Sort(list).GetRange(0, Math.Min(count, list.Count));
	}

	/// <summary>
	/// An empty list or array throws in these picks.
	/// </summary>
	public static E Get<E>(List<E> list)
	{
		return list[new Random(DateTime.Now.Millisecond).Next(0, list.Count)];
	}

	public static E RandomGet<E>(this List<E> list)
	{
		return Get(list);
	}

	public static List<E> RandomRange<E>(this List<E> list, int count)
	{
		return Range(list, count);
	}

	public static List<E> RandomClone<E>(this List<E> list)
	{
		return Sort(list);
	}

	public static E RandomGet<E>(this E[] array)
	{
		return array[new Random().Next(0, array.Length)];
	}	
}
