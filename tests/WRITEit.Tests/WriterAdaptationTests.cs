using System;
using com.gardetix.writeradaptation;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>Writer adaptation. The engine's licence check stays in force, so the tests stay before it.</summary>
    public class WriterAdaptationTests
    {
        [Fact]
        public void EachWrapperRejectsAMissingEngineBeforeAnyNativeCall()
        {
            Assert.Throws<NullReferenceException>(() => WriterAdaptationCollector.Create(null));
            Assert.Throws<NullReferenceException>(() => WriterAdaptationProfile.Create(null));
            Assert.Throws<NullReferenceException>(() => WriterAdaptationTrainer.Create(null));
        }
    }
}
