/*
 * Tracks collection of a word's letters in a random order, with a null word meaning disabled.
 * SetWord builds a shuffled list of letter positions, and CollectLetter advances LetterIndex
 * through that list. Reaching the word's length sets AllLettersCollected, which counts each
 * activation and raises events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameSessionSuperSkate
{
	public GameSessionSuperSkate()
	{
		this.wordIndices = new List<int>();
	}

	public event Action<GameSessionSuperSkate> LetterIndexChanged;

	public event Action<GameSessionSuperSkate> AllLettersCollectedChanged;

	public event Action<GameSessionSuperSkate> WordChanged;

	public string Word { get; private set; }

	public int ActivatedCounter { get; private set; }

	public int LetterIndex
	{
		get
		{
			return this.letterIndex;
		}
		private set
		{
			this.letterIndex = value;
			// This is recomputed on every assignment. An empty word gives 0 >= 0, so SetWord("")
			// immediately counts as all collected and increments ActivatedCounter.
			this.AllLettersCollected = (this.Word != null && this.letterIndex >= this.Word.Length);
			if (this.LetterIndexChanged != null)
			{
				this.LetterIndexChanged(this);
			}
		}
	}

	public bool AllLettersCollected
	{
		get
		{
			return this.allLettersCollected;
		}
		private set
		{
			if (this.allLettersCollected == value)
			{
				return;
			}
			this.allLettersCollected = value;
			if (this.allLettersCollected)
			{
				this.ActivatedCounter++;
			}
			if (this.AllLettersCollectedChanged != null)
			{
				this.AllLettersCollectedChanged(this);
			}
		}
	}

	public string NextLetter
	{
		get
		{
			if (!this.Enabled)
			{
				return null;
			}
			if (this.Word.Length == 0)
			{
				return null;
			}
			if (this.AllLettersCollected)
			{
				return null;
			}
			return (this.LetterIndex >= 0 && this.LetterIndex < this.Word.Length) ? this.Word[this.wordIndices[this.LetterIndex]].ToString() : null;
		}
	}

	public bool Enabled
	{
		get
		{
			return this.Word != null;
		}
	}

	public void Reset()
	{
		this.ActivatedCounter = 0;
	}

	public void SetWord(string word)
	{
		this.Word = word;
		this.wordIndices.Clear();
		if (this.Enabled)
		{
			for (int i = 0; i < this.Word.Length; i++)
			{
				this.wordIndices.Add(i);
			}
			// The comparator returns 1 or -1 at random, so after sorting, wordIndices[k] is the
			// word position of the k-th letter to collect; NextLetter reads Word at that position.
			this.wordIndices.Sort((int x, int y) => (UnityEngine.Random.value >= 0.5f) ? 1 : -1);
		}
		this.LetterIndex = 0;
		if (this.WordChanged != null)
		{
			this.WordChanged(this);
		}
	}

	/// <summary>
	/// The index is a position in Word, and it counts as collected if it appears among the first
	/// LetterIndex shuffled entries.
	/// </summary>
	public bool IsLetterCollected(int index)
	{
		if (!this.Enabled)
		{
			return false;
		}
		if (index >= this.wordIndices.Count)
		{
			return false;
		}
		for (int i = 0; i < this.LetterIndex; i++)
		{
			if (this.wordIndices[i] == index)
			{
				return true;
			}
		}
		return false;
	}

	public void CollectLetter()
	{
		if (!this.Enabled)
		{
			return;
		}
		if (this.AllLettersCollected)
		{
			return;
		}
		this.LetterIndex++;
	}

	private int letterIndex;

	private bool allLettersCollected;

	private List<int> wordIndices;
}
