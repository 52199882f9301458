/*
 * Test screen that lists the game's players. Selecting a player cell hands that player to the game
 * controller as winning-test data, and Next ends the game and hides the view. Show and Hide run
 * the view lifecycle calls in their fixed order.
 */
using System.Collections;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using UIToolkit.UI;
using UnityEngine;

namespace Meldaren.UI
{
    public class WinningTestView : UIView
    {
        public GameModel GameModel;
        public GameController GameController;
        public UIList Players;
        public override void ViewWillAppear(UIView sourceView = null)
        {
            base.ViewWillAppear(sourceView);
            PopulatePlayers();
        }

        private void PopulatePlayers()
        {
            Players.Populate(new ArrayList(GameModel.GameData.Players), false);

            // Handlers are attached to the cells created by this populate.
            for (var i = 0; i < Players.Cells.Count; i++)
                Players.Cells[i].GetComponent<UIPlayerCell>().OnSelected += OnSelected;
        }

        private void OnSelected(Player player)
        {
            GameController.SetWinningTestPlayerData(player);
        }

        public void Show()
        {
            ViewWillAppear();
            SetVisible(true);
            ViewAppeared();
        }
        
        public void Hide()
        {
            ViewWillDissappear();
            SetVisible(false);
            ViewDisappeared();
        }
        
        public void ButtonNextTapped()
        {
            // The null-conditional lets the view still hide when no controller is assigned.
            GameController?.GameOver();
            Hide();
        }
    }
}
