/*
 * Holds the tutorial's welcome dialogue and returns it unchanged.
 */
using UnityEngine;


public class AdventureTutorialPayload : EvreNix
{
  
   [SerializeField]
   private DialogueChunk[] _welcomeDialogue;

   public DialogueChunk[] GetWelcomeDialogue()
   {
      return _welcomeDialogue;
   }
}
