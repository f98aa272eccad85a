using DataSystem;
using StatusSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game model's rules through its own classes: statuses.
    [Collection("Engine")]
    public class GameModelTests
    {
        private static StatusSetting Status(bool canMerge)
        {
            var obj = ScriptableObject.CreateInstance<StatusSettingObject>();
            obj.name = "TestStatus";
            obj.CanMerge = canMerge;
            obj.valueMergeType = StatusSetting.ValueMergeTypes.Add;
            obj.durationMergeType = StatusSetting.DurationMergeTypes.Override;
            return obj.GetSetting();
        }

        [Fact]
        public void StatusOfAMergingSettingMergesAndOthersStackSideBySide()
        {
            var storage = new StatusStorage(null);
            var merging = Status(true);
            storage.Add(merging, 2f, 3);
            storage.Add(merging, 5f, 4);
            var status = Assert.Single(storage.Statuses);
            Assert.Equal(7, status.Value);
            Assert.Equal(5f, status.LifeTime);

            var stacking = Status(false);
            storage.Add(stacking, 2f, 1);
            storage.Add(stacking, 2f, 1);
            Assert.Equal(3, System.Linq.Enumerable.Count(storage.Statuses));
        }

        [Fact]
        public void StatusEndsWhenItsDurationRunsOut()
        {
            var storage = new StatusStorage(null);
            var setting = Status(false);
            storage.Add(setting, 1f, 1);
            storage.Update(0.6f);
            Assert.True(storage.Contains(setting));
            Assert.Equal(setting, storage.GetStatus("TestStatus").Setting);
            storage.Update(0.5f);
            Assert.False(storage.Contains(setting));
            Assert.Null(storage.GetStatus("TestStatus"));
        }
    }
}
