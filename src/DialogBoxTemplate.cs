/*
 * Fills one dialog entry with an optional header and body, hiding each label whose text is empty.
 */
using UnityEngine;

public class DialogBoxTemplate : MonoBehaviour
{
    public UILabel _Header;
    public UILabel _Content;

    public UISprite _Divider;

    public void UpdateDialogTemplate(string inHeaderText = "", string inContent = "")
    {
        if (_Header != null)
        {
            // A null or empty string deactivates the label and leaves its previous text untouched.
            bool activeState = string.IsNullOrEmpty(inHeaderText) ? false : true;
            _Header.gameObject.SetActive(activeState);
            if (activeState)
            {
                _Header.text = inHeaderText;
            }
        }
        if (_Content != null)
        {
            bool activeState = string.IsNullOrEmpty(inContent) ? false : true;
            _Content.gameObject.SetActive(activeState);
            if (activeState)
            {
                _Content.text = inContent;
            }
            gameObject.SetActive(true);
            // Waits for the content's next render only. The handler unsubscribes itself and then
            // resizes the label's collider to fit the text as drawn.
            _Content.onRender += HandleOnContentRender;
        }
    }

    void HandleOnContentRender(Material mat)
    {
        _Content.onRender -= HandleOnContentRender;
        _Content.ResizeCollider();
    }
}
