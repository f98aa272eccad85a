using System;
using System.Linq;
using System.Reflection;
using FairyGUI;
using UISystem;
using Xunit;

namespace Game.Tests
{
    // The UI package descriptions (Resources/UI) against the game's component classes, which bind
    // their parts by index and cast them hard: the game started as the Player starts it.
    [Collection("Engine")]
    public class UIPackageTests : GameTest
    {
        public UIPackageTests() => StartPlayer();

        [Fact]
        public void EveryComponentClass_IsMadeFromThePackage_WithEveryBoundPartSet()
        {
            Type[] classes = typeof(UIManager).Assembly.GetTypes()
                .Where(t => t.Namespace == "UIPackage_Main" && typeof(GComponent).IsAssignableFrom(t) && !t.IsAbstract)
                .ToArray();
            Assert.True(classes.Length >= 129, classes.Length + " component classes");
            foreach (Type type in classes)
            {
                object ui = type.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                Assert.IsType(type, ui);
                foreach (FieldInfo field in type.GetFields().Where(f => f.Name.StartsWith("m_")))
                    Assert.True(field.GetValue(ui) != null, type.Name + "." + field.Name + " is not bound");
            }
        }
    }
}
