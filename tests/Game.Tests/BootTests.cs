/*
 * Boots once from an empty data folder and checks that start-up finished, the main menu is on top
 * and shown, and the save file was written.
 */
using System.IO;
using Host;
using Xunit;

namespace Game.Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void FirstBootReachesTheMainMenuAndWritesTheSaveFile()
		{
			Boot();

			Assert.True(GameManager.finishedStartUp);
			Assert.True(GameManager.GSM.IsInState(GameStateType.MainMenu));
			Assert.True(UIManager.GetPanel<PanelMainMenu>().gameObject.activeInHierarchy);
			Assert.True(File.Exists(HostScenes.SaveFilePath));
		}
	}
}
