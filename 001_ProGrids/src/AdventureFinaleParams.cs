/*
 * Tells the finale state whether it is being re-entered from the tie-breaker.
 */
using UnityEngine;

public class AdventureFinaleParams : SSCGameStateParams
{
	public bool fromTieBreaker;

	public AdventureFinaleParams(bool inFromTieBreaker = false)
	{
		fromTieBreaker = inFromTieBreaker;
	}
}
