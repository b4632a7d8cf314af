/*
 * Exercises library pieces outside full rounds: CSV parsing with quoted cells and typed getters,
 * seeded random streams, creating and destroying singletons, cancelling the loading overlay,
 * building a preferences form from a JSON definition, and an optional type. Tests that need the
 * engine open a GameRun, create objects inside Engine.Build, and move on with Engine.Frame or wait
 * commands. The pure data tests use no GameRun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Format;
using Belvatia.Localization;
using Belvatia.Preferences;
using Belvatia.Random;
using Belvatia.UI;
using Belvatia.UI.Input;
using Cysharp.Threading.Tasks;
using GameHost;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CsvKeepsQuotedSeparatorsAndNewlinesInOneCell()
        {
            // The first row names the columns and the blank line is skipped, which leaves three
            // data rows; doubled quotes inside a quoted cell become one quote.
            var csv = CSVHelper.Parse("a,b\n1,\"x,y\"\n\n2,\"line\nbreak\"\n\"say \"\"hi\"\"\",z\n", true);

            Assert.Equal(3, csv.NumRow);
            Assert.True(csv.GetString(0, "b", out var cell));
            Assert.Equal("x,y", cell);
            Assert.True(csv.GetString(1, "b", out cell));
            Assert.Equal("line\nbreak", cell);
            Assert.True(csv.GetString(2, "a", out cell));
            Assert.Equal("say \"hi\"", cell);
            Assert.True(csv.GetString(2, "b", out cell));
            Assert.Equal("z", cell);
            // A missing column returns false and gives an empty cell.
            Assert.False(csv.GetString(0, "missing", out cell));
            Assert.Equal("", cell);
        }

        [Fact]
        public void CsvTypedGettersParseOrFallBack()
        {
            var csv = CSVHelper.Parse("flag,n,lang\nT,12,English\nx,y,Nope\n", true);

            // GetBool reads T as true; a non-numeric n makes GetInt return false.
            Assert.True(csv.GetBool(0, "flag", out var flag) && flag);
            Assert.True(csv.GetInt(0, "n", out var n) && n == 12);
            Assert.False(csv.GetInt(1, "n", out _));
            Assert.True(csv.GetEnum(0, "lang", out Language lang, Language.Japanese) && lang == Language.English);
            // An unknown name makes GetEnum return false and leaves the given default in the out
            // value.
            Assert.False(csv.GetEnum(1, "lang", out lang, Language.Japanese));
            Assert.Equal(Language.Japanese, lang);
        }

        [Fact]
        public void SeededStreamsRepeatAndStayInRange()
        {
            var a = new RandomStream(0);
            var b = new RandomStream(0);
            // Two streams with the same seed give the same sequence.
            Assert.Equal(Enumerable.Range(0, 5).Select(_ => a.Next()), Enumerable.Range(0, 5).Select(_ => b.Next()));
            // The upper bound of Range is exclusive: Range(3, 5) gives only 3 or 4 over 50 draws.
            Assert.All(Enumerable.Range(0, 50).Select(_ => a.Range(3, 5)), v => Assert.InRange(v, 3, 4));
            Assert.Throws<DivideByZeroException>(() => a.Choice(new List<int>()));
        }

        [Fact]
        public void SecondSingletonDestroysItselfAndAGoneOneIsMadeAgain()
        {
            using var game = new GameRun();
            LocalizationState first = null, second = null;
            // Both components are added in one build; only the second one added is marked
            // destroyed at once, and its GameObject is null one frame later.
            Engine.Build(() =>
            {
                first = new GameObject("first").AddComponent<LocalizationState>();
                second = new GameObject("second").AddComponent<LocalizationState>();
            });
            Assert.False(first.IsDestoyed);
            Assert.True(second.IsDestoyed);
            Engine.Frame();
            Assert.True(second.gameObject == null);
            Assert.Same(first, Singleton<LocalizationState>.Instance);

            // Once the instance's object is destroyed and a frame passes, Instance creates a new
            // one that reports ready.
            UnityEngine.Object.Destroy(first.gameObject);
            Engine.Frame();
            var made = Singleton<LocalizationState>.Instance;
            Assert.NotSame(first, made);
            Assert.True(made.IsReady);
        }

        [Fact]
        public void ExistingSingletonIsNeverMade()
        {
            using var game = new GameRun();
            // SingletonExisting returns null instead of creating one and writes a message that
            // GameRun captures from the console.
            Assert.Null(SingletonExisting<LocalizationData>.Instance);
            Assert.Contains("must be placed in the scene", game.Output);
        }

        [Fact]
        public void LoadingHidesAgainWhenItsTaskIsCancelled()
        {
            using var game = new GameRun();
            game.Start().Run("wait 3");
            var loading = UnityEngine.Object.FindObjectOfType<LoadingUI>();
            var cancel = new CancellationTokenSource();
            // The wrapped task never finishes on its own, so only cancelling can end it; the
            // overlay is enabled while it runs.
            loading.WithTask(UniTask.WaitUntil(() => false, cancellationToken: cancel.Token)).Forget();
            Assert.True(loading.enabled);

            cancel.Cancel();
            game.Run("wait 0.1");
            // After the cancel and 0.1 s, the overlay is disabled again.
            Assert.False(loading.enabled);
        }

        /// <summary>
        /// Creates a named GameObject under the parent and returns the component added to it.
        /// </summary>
        static T Child<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go.AddComponent<T>();
        }

        [Fact]
        public void FormIsReadyOnceItsRowsExistAndUnsavedRowsStartAtTheirDefaults()
        {
            using var game = new GameRun();
            PreferencesUI form = null;
            var manager = new GameObject("manager").AddComponent<PreferencesManager>();
            manager.definition = ScriptableObject.CreateInstance<PreferencesDefinition>();
            // The definition is filled from the CustomGame JSON in the data folder.
            Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(Scenes.DataFolder, "Preferences/CustomGame.json")), manager.definition);
            // Only enemy.count is given a stored value, so every other row should show its
            // default.
            manager.preferences.intValues["enemy.count"] = 3;
            Engine.Build(() =>
            {
                new GameObject("state").AddComponent<LocalizationState>();
                // One CSV row gives the fixmap key a text for each language column.
                new GameObject("data").AddComponent<LocalizationData>().groupedTextDataList = new List<LocalizationData.GroupedTextData>
                {
                    new LocalizationData.GroupedTextData { group = "ui", textAssetRaw = new TextAsset("key,en,ja\nfixmap,Fix the map,マップを固定\n") }
                };
                form = new GameObject("form").AddComponent<PreferencesUI>();
                form.useLocalization = true;
                // Scenes.Set is given the form, a field name and an object, here for the row
                // container and each of the three row templates.
                Scenes.Set(form, "root", Child<RectTransform>("Rows", form.transform));
                var boolRow = Child<PreferencesBoolUI>("BoolTemplate", form.transform);
                boolRow.label = Child<TextMeshProUGUI>("Label", boolRow.transform);
                boolRow.toggle = Child<Toggle>("Toggle", boolRow.transform);
                Scenes.Set(form, "boolUITemplate", boolRow);
                var floatRow = Child<PreferencesFloatUI>("FloatTemplate", form.transform);
                floatRow.label = Child<TextMeshProUGUI>("Label", floatRow.transform);
                floatRow.slider = Child<Slider>("Slider", floatRow.transform);
                Scenes.Set(form, "floatUITemplate", floatRow);
                var intRow = Child<PreferencesIntUI>("IntTemplate", form.transform);
                intRow.label = Child<TextMeshProUGUI>("Label", intRow.transform);
                intRow.intInput = Child<IntInput>("IntInput", intRow.transform);
                foreach (var button in new[] { "buttonMinus", "buttonPlus" }) Scenes.Set(intRow.intInput, button, Child<Button>(button, intRow.intInput.transform));
                Scenes.Set(intRow.intInput, "textValue", Child<TextMeshProUGUI>("Value", intRow.intInput.transform));
                Scenes.Set(form, "intUITemplate", intRow);
            });

            // Setup runs asynchronously: the form is not ready right after the call, but it is
            // after one frame.
            form.SetupAsync(manager).Forget();
            Assert.False(form.IsReady);
            Engine.Frame();
            Assert.True(form.IsReady);
            // The label comes from the ja column of the localization data.
            Assert.Equal("マップを固定", form.BoolUIDict["fixmap"].label.text);
            // The rows with no stored value show the definition's defaults, while enemy.count
            // shows the stored 3.
            Assert.True(form.BoolUIDict["radio.has.meter"].toggle.isOn);
            Assert.Equal(0.5f, form.FloatUIDict["dungeon.length"].slider.value);
            Assert.Equal(2f, form.FloatUIDict["nail.ratio"].slider.value);
            Assert.Equal(5, form.IntUIDict["escapee.count"].intInput.value);
            Assert.Equal(3, form.IntUIDict["enemy.count"].intInput.value);
        }

        [Fact]
        public void OptionalHoldsNullAsAValue()
        {
            // Create(null) gives an Optional that has a value, which is null, unlike Empty.
            var some = Optional<string>.Create(null);
            var none = Optional<string>.Empty();

            Assert.True(some.HasValue);
            Assert.Equal("some", some.Match(v => "some", () => "none"));
            Assert.Equal("none", none.Match(v => "some", () => "none"));
            int calls = 0;
            // MatchSome runs only for the Optional that has a value, so the count ends at 1.
            none.MatchSome(_ => calls++);
            some.MatchSome(_ => calls++);
            Assert.Equal(1, calls);
        }
    }
}
