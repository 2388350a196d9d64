/*
 * Main menu that hands a room choice to the Play scene through PlayerPrefs: Join stores the typed
 * numeric token as RoomToken, Create stores an empty RoomToken, and Room.Start branches on that
 * value.
 */
using App.Global;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace App.Controller
{
    public class Menu : MonoBehaviour
    {
        public TMP_InputField tokenInput;
        public Button createButton;
        public Button joinButton;

        private void Start()
        {
            tokenInput.onValueChanged.AddListener(ValidateInput);
            createButton.onClick.AddListener(CreateClicked);
            joinButton.onClick.AddListener(JoinClicked);
        }
    
        /// <summary>
        /// Keeps the field numeric by dropping the last character whenever the new text does not
        /// parse as an int; for example, typing "12a" leaves "12".
        /// </summary>
        private void ValidateInput(string input)
        {
            if (!string.IsNullOrEmpty(tokenInput.text) && !int.TryParse(input, out _))
            {
                tokenInput.text = tokenInput.text.Substring(0, tokenInput.text.Length - 1);
            }
        }

        private void JoinClicked()
        {
            string token = tokenInput.text;
            PlayerPrefs.SetString("RoomToken", token);
            SceneManager.LoadScene("Play");
        }
    
        private void CreateClicked()
        {
            PlayerPrefs.SetString("RoomToken", "");
            SceneManager.LoadScene("Play");
        }
    }
}
