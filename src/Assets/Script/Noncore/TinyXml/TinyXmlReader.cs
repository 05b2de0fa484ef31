using System;
using UnityEngine;

/// <summary>
/// Forward-only tag scanner. Each Read moves idx past the next tag and overwrites tagName,
/// isOpeningTag and content.
/// </summary>
public class TinyXmlReader
{
	int idx = 0;
	private string xmlString = string.Empty;
	
	public bool isOpeningTag = false;
	public string tagName = string.Empty;
	public string content = string.Empty;

	public TinyXmlReader(string newXmlString)
	{
		this.xmlString = newXmlString;
	}

	private int IndexOf(char _c, int _i)
	{
		for (int i = _i; i < this.xmlString.Length; i++)
		{
			if (this.xmlString[i] == _c)
			{
				return i;
			}
		}
		return -1;
	}

	// return next tag
	public bool Read()
	{
		// запомнили, с какой позиции начать поиск при следующем вызове.
		if (this.idx > -1) this.idx = this.xmlString.IndexOf ("<", this.idx);
		if (this.idx == -1)
		{
			return false;
		}
		this.idx++;
		int g = IndexOf ('>', this.idx);
		int n = IndexOf(' ', this.idx);
		// The name ends at the first space or '>', whichever comes first, so "<item id=1>" gives
		// "item" and attributes are dropped.
		if (n == -1 || g < n) n = g;
		if (g == -1) return false;
		tagName = this.xmlString.Substring (this.idx, n - this.idx);
		this.idx = g;
		if (tagName.StartsWith ("/"))
		{
			isOpeningTag = false;
			tagName = tagName.Remove (0, 1);
		} else {
			isOpeningTag = true;
		}
		// запоминаем контент, только если встречаем тэг открывающийся
		if (isOpeningTag)
		{
			int n2 = this.xmlString.IndexOf("<", this.idx);
			if (n2 == -1)
			{
				return false;
			}
			// Content is the trimmed text between this tag's '>' and the next '<'. Closing tags
			// leave content from the last opening tag.
			content = this.xmlString.Substring(this.idx + 1, n2 - this.idx - 1);
			content = content.Trim ();
		}
		return true;
	}
	/// <summary>
	/// Returns false at the end of input and also when the closing tag named endingTag is read.
	/// </summary>
	public bool Read(string endingTag)
	{
		// прочитали следующий тэг
		bool flag = this.Read(); 
		// если тэг = закрывающему и не открывающийся, то игнорим
		if (tagName == endingTag && !isOpeningTag)
			//если тэг совпадает с тэгом конца чтения и он закрывающийся, то возвращаем false
		{
			flag = false;
		}
		return flag;
	}
}
