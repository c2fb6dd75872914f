/*
 * Plain data pair holding an article's type and its ID, both as strings.
 */
using UnityEngine;

public class Articles 
{
	public string _ArticleType;
	public string _ArticleID;
}
