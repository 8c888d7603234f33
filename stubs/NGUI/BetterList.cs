// Stand-in for NGUI's BetterList<T>: a growable list that exposes its buffer and size.
using System;
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer;
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
		{
			yield return buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			Array.Resize(ref buffer, buffer == null ? 32 : Math.Max(32, buffer.Length << 1));
		}
		buffer[size++] = item;
	}

	public void Push(T item)
	{
		Add(item);
	}

	public T Pop()
	{
		if (size == 0)
		{
			return default(T);
		}
		T item = buffer[--size];
		buffer[size] = default(T);
		return item;
	}

	public void Clear()
	{
		if (buffer != null)
		{
			Array.Clear(buffer, 0, size);
		}
		size = 0;
	}

	public bool Remove(T item)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (comparer.Equals(buffer[i], item))
			{
				RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size)
		{
			return;
		}
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}
}
