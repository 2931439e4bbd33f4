using System;
using UnityEngine;
namespace Extra
{
	public class Wrapper
	{
		public static void HideAdButtons( MonoBehaviour inMonoBehaviour )
		{
			// The walk starts at the object the script is attached to, so only that object and its
			// descendants are checked.
			HideAdButtons( inMonoBehaviour.gameObject, "" );
		} // HideAdButtons
		
		public static void HideAdButtons( GameObject gameObject )
		{
			HideAdButtons( gameObject, "" );
		} // HideAdButtons
		
		public static bool HideAdButtons( GameObject gameObject , string indent )
		{
			bool hideParent=false;

			// this is ad buttons content
			if( gameObject.name.Equals("PrivacyPolicyLayoutButton")) {
				gameObject.SetActive( false );
			} // if privacy policy layout

			if( gameObject.name.Equals("MoreGames")) {
				gameObject.SetActive( false );
			} // if more games

			if( gameObject.name.Equals("PrivacyButton")) {
				gameObject.SetActive( false );
			} // if privacy button
			
			if( gameObject.name.Equals("TermsButton")) {
				gameObject.SetActive( false );
			} // if terms button

			// Children are still walked after this object is deactivated, so matching buttons
			// deeper in the tree are hidden too.
			foreach (Transform child in gameObject.transform) {
				if( HideAdButtons( child.gameObject , indent + "  " ) ) {
					gameObject.SetActive( false );
				}
			} // foreach

			return hideParent;
		} // HideAdButtons

	} // Wrapper

} // Extra
