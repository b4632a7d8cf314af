using System;
using System.Collections.Generic;
using System.Linq;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using Belvatia.Format;
using Belvatia.Localization;
using Belvatia.Random;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void CsvKeepsQuotedSeparatorsAndNewlinesInOneCell()
        {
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
            Assert.False(csv.GetString(0, "missing", out cell));
            Assert.Equal("", cell);
        }

        [Fact]
        public void CsvTypedGettersParseOrFallBack()
        {
            var csv = CSVHelper.Parse("flag,n,lang\nT,12,English\nx,y,Nope\n", true);

            Assert.True(csv.GetBool(0, "flag", out var flag) && flag);
            Assert.True(csv.GetInt(0, "n", out var n) && n == 12);
            Assert.False(csv.GetInt(1, "n", out _));
            Assert.True(csv.GetEnum(0, "lang", out Language lang, Language.Japanese) && lang == Language.English);
            Assert.False(csv.GetEnum(1, "lang", out lang, Language.Japanese));
            Assert.Equal(Language.Japanese, lang);
        }

        [Fact]
        public void SeededStreamsRepeatAndStayInRange()
        {
            var a = new RandomStream(0);
            var b = new RandomStream(0);
            Assert.Equal(Enumerable.Range(0, 5).Select(_ => a.Next()), Enumerable.Range(0, 5).Select(_ => b.Next()));
            Assert.All(Enumerable.Range(0, 50).Select(_ => a.Range(3, 5)), v => Assert.InRange(v, 3, 4));
            Assert.Throws<DivideByZeroException>(() => a.Choice(new List<int>()));
        }

        [Fact]
        public void SecondSingletonDestroysItselfAndAGoneOneIsMadeAgain()
        {
            using var game = new GameRun();
            LocalizationState first = null, second = null;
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
            Assert.Null(SingletonExisting<LocalizationData>.Instance);
            Assert.Contains("must be placed in the scene", game.Output);
        }

        [Fact]
        public void OptionalHoldsNullAsAValue()
        {
            var some = Optional<string>.Create(null);
            var none = Optional<string>.Empty();

            Assert.True(some.HasValue);
            Assert.Equal("some", some.Match(v => "some", () => "none"));
            Assert.Equal("none", none.Match(v => "some", () => "none"));
            int calls = 0;
            none.MatchSome(_ => calls++);
            some.MatchSome(_ => calls++);
            Assert.Equal(1, calls);
        }
    }
}
