/*
 * Holds one user's entry from a hashtable, and sets each field only when its key is present.
 */
using UnityEngine;
using System.Collections;

public class PostBlitzUserData
{
	public string username;
	public int rank;
	public int score;
	public string profileImage;
	
	public PostBlitzUserData() {}
	public PostBlitzUserData(Hashtable hash)
	{
		if(hash["username"] != null) username = hash["username"].ToString();
		// Unboxes as double before the int cast, so a boxed int would throw InvalidCastException.
		if(hash["rank"] != null) rank = (int)(double)hash["rank"];
		if(hash["score"] != null) score = (int)(double)hash["score"];
		if(hash["profileImage"] != null) profileImage = hash["profileImage"].ToString();
	}
}
