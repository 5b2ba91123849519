using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using BoardSharedStructures;
using BoardBaseClasses;
using System.Windows.Input;
using BoardUtilities.Developer;
using BoardUtilities.Globalization;
using BoardUtilities;

namespace TelriVio
{
	/// <summary>
	/// Tab for a blackboard screen; the content is just the page designer in a Grid, with no
	/// overlays or history.
	/// </summary>
	public class BoardBlackBoardTabItem : BoardAbstractScreenTabItem
	{
		public BoardBlackBoardTabItem(Screen screen, Capsule cps)
		{
			Capsule = cps;
			LoadBlackBoardScreen(screen);
		}
		public override bool CanClose()
		{

			// An unsaved blackboard screen is saved before the close check, so CanCloseScreen
			// looks at its saved state.
			if (Screen.Guid == ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID)
			{
				BoardCapsuleManager.CapsuleManager.SaveScreen(Capsule, Screen, null);
			}
			return BoardCapsuleManager.CapsuleManager.CanCloseScreen(Capsule, Screen);
		}

		public override bool Save()
		{
			//if this is a new blackboard screen (no guid)
			//name it and assign a guid! we cannot have a capsule without a guid!
			if (Screen.Guid == ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID)
			{
				// Save As is expected to give the screen a real Guid; if it still has the default
				// Guid afterwards, the save counts as cancelled and false is returned.
				ApplicationCommands.SaveAs.Execute(this, null);
				//if the guid changed then it was successfully saved! move the screen into the right capsule!
				if (Screen.Guid != ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID)
				{
					((Capsule)BoardContext.Current.CurrentBlackBoardCapsule).ScreenList.Remove(ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID);
					((Capsule)BoardContext.Current.CurrentBlackBoardCapsule).NotYetSavedScreens.Remove(ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID);

					// Announces the newly saved screen by its name and new Guid.
					Messenger.Default.Send<AddNewRoomMessage>(new AddNewRoomMessage(Screen.ScreenName, Screen.Guid));
				}
				return Screen.Guid != ScreenConstants.DEFAULT_BLACKBOARD_SCREEN_ID;
			}
			return BoardCapsuleManager.CapsuleManager.SaveScreen(Capsule, Screen, null);
		}

		public bool LoadBlackBoardScreen(Screen screen)
		{
			try
			{
				MouseManager.SetWait();
				SetEnvironment(screen);

				var b = new Binding();
				Grid g = new Grid();
				g.Children.Add((UIElement)Screen.PageDesigner);
				b.Source = g;
				SetBinding(ContentProperty, b);
				return true;
			}
			finally
			{
				MouseManager.SetToNull();
			}
		}
	}

}
