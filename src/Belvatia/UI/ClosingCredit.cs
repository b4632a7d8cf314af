/*
 * Builds and scrolls an end-credits list. Setup turns each serialized Block into children under
 * the layout group: first a localized title, then an optional sprite and an optional name for each
 * crew, then a fixed-height spacer. Awake caches the layout's RectTransform and start position,
 * and Start runs Setup and, if playOnStart is set, Play. Update then moves the layout upward each
 * frame while playing. Once positionY exceeds the layout's height, the component marks itself
 * completed and raises OnFinished a single time; Stop and Play only pause and resume before that
 * point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belvatia.Localization;
using Belvatia.Data.Singleton;
using TMPro;

namespace Belvatia.UI
{
  public class ClosingCredit : MonoBehaviour
  {
    /// <summary>
    /// Pairs a language with its title text; Setup picks the entry whose language equals the
    /// current LocalizationState language.
    /// </summary>
    [Serializable]
    public class Title
    {
      public Language language;
      public string title;

      public Title(Language language, string title)
      {
        this.language = language;
        this.title = title;
      }
    }

    /// <summary>
    /// One credit entry; either part may be left empty, because Setup skips a null sprite and an
    /// empty text independently.
    /// </summary>
    [Serializable]
    public class Crew
    {
      public string text;
      public Sprite sprite;
      /// <summary>
      /// Applied as the sprite object's sizeDelta; with preserveAspect the image is fitted inside
      /// this box rather than stretched.
      /// </summary>
      public Vector2 spriteSize = new Vector2(300, 300);
    }

    [Serializable]
    public class Block
    {
      /// <summary>
      /// Fallback used only when no entry in titles matches the current language, or the matching
      /// entry's title is empty.
      /// </summary>
      public Title baseTitle;
      public List<Title> titles;
      public List<Crew> crews = new List<Crew>();
    }

    public float scrollSpeed = 4;
    public Color titleColor = new Color(0.73f, 0.3f, 0.34f);
    public Color crewColor = new Color(1, 1, 1, 1);
    [SerializeField]
    bool playOnStart = true;
    public float titleFontSize = 30;
    public float crewFontSize = 30;

    public float crewCharacterSpacing = 6;
    public float crewLineSpacing = 28;


    public float separatorHeight = 30;
    /// <summary>
    /// Copied into positionY in Awake, so changing it after Awake has no effect on the running
    /// scroll.
    /// </summary>
    public float initialPositionY = -1080;

    [SerializeField]
    LayoutGroup layoutGroup;
    /// <summary>
    /// Cached from layoutGroup in Awake and moved by Update; its sizeDelta.y is compared with
    /// positionY to decide when scrolling ends.
    /// </summary>
    RectTransform layout;

    [SerializeField]
    TMP_FontAsset fontAsset;

    [SerializeField]
    Material fontMaterial;

    [SerializeField]
    LocalizedTMProFontData localizedFontData;

    [SerializeField]
    List<Block> blocks = new List<Block>();

    bool isPlaying;
    /// <summary>
    /// Guards Setup so calling it again, for example after Start already ran it, does not create a
    /// second set of children.
    /// </summary>
    bool didSetup;

    /// <summary>
    /// Set once scrolling ends; only Awake clears it, so afterwards Update stays idle and
    /// OnFinished is not raised again.
    /// </summary>
    bool completed;

    public event Action OnFinished;

    void Awake()
    {
      completed = false;

      layout = layoutGroup.GetComponent<RectTransform>();
      // positionY is declared further down with 0, but it is overwritten here before any Update
      // runs.
      positionY = initialPositionY;
    }

    void Start()
    {
      Setup();
      if (playOnStart)
      {
        Play();
      }
    }

    public void Setup()
    {
      if (didSetup)
      {
        return;
      }
      didSetup = true;

      foreach (var block in blocks)
      {
        {
          var go = new GameObject("Block");
          go.transform.SetParent(layoutGroup.transform);
          go.transform.localScale = Vector3.one;

          var text = go.AddComponent<TextMeshProUGUI>();
          var title = "";
          // Takes the first title whose language equals the current one. With Japanese active, the
          // Japanese entry wins; with English active, the template blocks have no match and fall
          // back to baseTitle.
          foreach (var localizedTitle in block.titles)
          {
            if (LocalizationState.Instance.language == localizedTitle.language)
            {
              title = localizedTitle.title;
              break;
            }
          }
          if (string.IsNullOrEmpty(title) && block.baseTitle != null)
          {
            title = block.baseTitle.title;
          }
          text.text = title;
          text.alignment = TextAlignmentOptions.Center;
          text.fontSize = titleFontSize;
          text.font = fontAsset;
          text.fontMaterial = fontMaterial;
          // Title spacing is fixed here, while crew names use the configurable
          // crewCharacterSpacing.
          text.characterSpacing = 2.3f;
          text.color = titleColor;

          go.AddComponent<LayoutElement>();
          // Only title objects get LocalizedTMProFont with the shared data; crew names keep
          // fontAsset and fontMaterial as set.
          if (localizedFontData != null)
          {
            var localized = go.AddComponent<LocalizedTMProFont>();
            localized.localizedTMProFontData = localizedFontData;
          }

          // Vertical preferred-size fitting gives each text object the height its content needs,
          // so multi-line titles get a matching height.
          var sizeFitter = go.AddComponent<ContentSizeFitter>();
          sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        foreach (var crew in block.crews)
        {
          // A crew may have a sprite, a name or both; the sprite is parented first, so it precedes
          // the name among the layout group's children.
          if (crew.sprite != null)
          {
            var go = new GameObject("Crew.sprite");
            go.transform.SetParent(layoutGroup.transform);
            go.transform.localScale = Vector3.one;

            var image = go.AddComponent<Image>();
            image.sprite = crew.sprite;
            image.preserveAspect = true;

            go.GetComponent<RectTransform>().sizeDelta = crew.spriteSize;
          }

          var crewTitle = crew.text;
          if (!string.IsNullOrEmpty(crewTitle))
          {
            var go = new GameObject("Crew.name");
            go.transform.SetParent(layoutGroup.transform);
            go.transform.localScale = Vector3.one;

            var text = go.AddComponent<TextMeshProUGUI>();
            text.text = crewTitle;
            text.alignment = TextAlignmentOptions.Center;
            text.fontSize = crewFontSize;
            text.font = fontAsset;
            text.fontMaterial = fontMaterial;
            text.characterSpacing = crewCharacterSpacing;
            text.lineSpacing = crewLineSpacing;
            text.color = crewColor;

            go.AddComponent<LayoutElement>();

            var sizeFitter = go.AddComponent<ContentSizeFitter>();
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
          }
        }
        // Separator
        {
          var go = new GameObject("Separator");
          go.transform.SetParent(layoutGroup.transform);
          // A bare GameObject has a plain Transform. Adding RectTransform replaces it, so the
          // spacer can carry separatorHeight as its height while keeping the default width.
          var rect = go.AddComponent<RectTransform>();
          rect.sizeDelta = new Vector2(rect.sizeDelta.x, separatorHeight);
        }
      }
    }

    public void Play()
    {
      // Only lets Update advance; it does not restart a finished scroll, because completed stays
      // set.
      isPlaying = true;
    }

    public void Stop()
    {
      isPlaying = false;
    }

    float positionY = 0;

    void Update()
    {
      if (completed) return;
      if (!isPlaying) return;

      // Move
      layout.anchoredPosition = new Vector2(0, positionY);
      // Speed scales with screen height and uses deltaTime for frame-rate independence. At 1080
      // pixels and scrollSpeed 4 this gives 1080 * 4 / 100 = 43.2 units per second. The new value
      // is applied on the next frame, so the first playing frame shows initialPositionY.
      positionY += Screen.height * Time.deltaTime * scrollSpeed / 100;

      // Fin
      if (positionY - layout.sizeDelta.y > 0)
      {
        // Example: starting at -1080 with a layout 2000 high, positionY must climb 3080 units,
        // about 71 seconds at 43.2 per second, before this runs.
        completed = true;
        OnFinished?.Invoke();
      }
    }

    /// <summary>
    /// Editor context-menu helper. It replaces the whole blocks list with six blocks, each with an
    /// English base title plus Japanese and Simplified Chinese titles and no crews, discarding any
    /// blocks already configured.
    /// </summary>
    [ContextMenu("Set up blocks with template")]
    void SetUpBlocksWithTemplate()
    {
      var developerBlock = new Block();
      developerBlock.baseTitle = new Title(Language.English, "Developer");
      developerBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "開発者"),
				new Title(Language.SChinese, "开发者"),
			};

      var fontBlock = new Block();
      fontBlock.baseTitle = new Title(Language.English, "Font");
      fontBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "フォント"),
				new Title(Language.SChinese, "字体"),
			};

      var textureBlock = new Block();
      textureBlock.baseTitle = new Title(Language.English, "Texture");
      textureBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "テクスチャ"),
				new Title(Language.SChinese, "纹理"),
			};

      var soundBlock = new Block();
      soundBlock.baseTitle = new Title(Language.English, "Sound");
      soundBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "サウンド"),
				new Title(Language.SChinese, "声音"),
			};

      var specialThanksBlock = new Block();
      specialThanksBlock.baseTitle = new Title(Language.English, "Special Thanks");
      specialThanksBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "スペシャルサンクス"),
				new Title(Language.SChinese, "特别感谢"),
			};

      var productionBlock = new Block();
      productionBlock.baseTitle = new Title(Language.English, "Production");
      productionBlock.titles = new List<Title>() {
				new Title(Language.Japanese, "制作"),
				new Title(Language.SChinese, "制作"),
			};

      blocks = new List<Block>() {
				developerBlock,
				fontBlock,
				textureBlock,
				soundBlock,
				specialThanksBlock,
				productionBlock,
			};
    }
  }
}
