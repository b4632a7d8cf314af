/*
 * Shows a readable document when its Interactable is used. Start waits for localization to be
 * ready, caches the text for the current language, and only then hooks the interact prompt and the
 * interact event. Both hooks check DocumentUI, so nothing happens while a document is already
 * open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Localization;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Interactable))]
public class Document : MonoBehaviour
{
    [System.Serializable]
    public class LangTextAsset {
        public Language lang;
        public TextAsset textAsset;
    }

    [SerializeField] private LocalizedString stringRead;
    [SerializeField] private List<LangTextAsset> langTextAssetList;
    [SerializeField] private AudioClip clip;

    private string textBuffer;

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => LocalizationState.Instance.IsReady);

        UpdateText();

        var interactable = GetComponent<Interactable>();

        interactable.SetMessageFunc(GetInteractText);
        interactable.onInteract.AddListener(OnInteract);
    }

    private void UpdateText()
    {
        // Takes the first entry whose language matches, so any later duplicates are ignored.
        var langTextAsset = langTextAssetList.Find(lt => lt.lang == LocalizationState.Instance.language);

        if (langTextAsset == null)
        {
            Debug.LogError($"Missing TextAsset {gameObject.name} for language:{LocalizationState.Instance.language}");
            // On a miss textBuffer keeps its old value, which is null on the first call, and
            // OnInteract passes that value to DocumentUI.
            return;
        }

        textBuffer = langTextAsset.textAsset.text;
    }

    private Optional<string> GetInteractText()
    {
        if (DocumentUI.Instance.IsShown)
        {
            // An empty result means no prompt is shown while the document view is open.
            return Optional<string>.Empty();
        }

        return Optional<string>.Create(stringRead.text);
    }

    private void OnInteract()
    {
        if (DocumentUI.Instance.IsShown)
        {
            return;
        }

        DocumentUI.Instance.Open(textBuffer, clip);
    }
}
