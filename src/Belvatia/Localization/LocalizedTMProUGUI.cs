/*
 * Feeds a LocalizedString's text into the TextMeshProUGUI on the same object. Awake clears the
 * displayed text and subscribes to onTextUpdated, passing the text through textMapper when one is
 * set. Start waits until the LocalizedString is ready and asks it for the text once more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belvatia.Data.Singleton;
using TMPro;
using UnityEngine;

namespace Belvatia.Localization
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    [RequireComponent(typeof(LocalizedString))]
    public class LocalizedTMProUGUI : MonoBehaviour
    {
        LocalizedString localizedString;
        TextMeshProUGUI tmpro;

        /// <summary>
        /// Use this if you want to do some processing (e.g. inserting unbreakable space before punctuation in French) after text retrieval
        /// </summary>
        public Func<string, string> textMapper;

        void Awake()
        {
            localizedString = GetComponent<LocalizedString>();
            if (localizedString == null)
            {
                Debug.LogWarning("Missing LocalizedTextUpdater @" + name);
            }
            tmpro      = GetComponent<TextMeshProUGUI>();
            // Cleared so that text set in the editor is not shown before the first lookup
            // completes.
            tmpro.text = "";

            localizedString.onTextUpdated.AddListener(
                (text) =>
                {
                    // textMapper is read on every update, so assigning it later affects the next
                    // text that arrives, not text already shown.
                    if (textMapper == null)
                    {
                        tmpro.text = text;
                    }
                    else
                    {
                        tmpro.text = textMapper(text);
                    }
                }
            );
        }

        IEnumerator Start()
        {
            yield return new WaitUntil(() => localizedString.IsReady);
            // LocalizedString already pushed text in its own Start. This call sends it again, so a
            // textMapper assigned in the meantime is applied.
            localizedString.UpdateText();
        }
    }
}
