/*
 * A message box that is centered full screen and hidden on creation. Show adds it to the root,
 * makes it visible and sets the text. While it is visible, later Show calls are ignored, so the
 * first message stays until closed. OnUpdate re-adds the visible box to the root every frame,
 * which keeps it the last child and so drawn above the others. The close button only hides it.
 */
using FairyGUI;
using FairyGUI.Utils;
using UISystem;

namespace UIPackage_Main
{
    public class UI_UIPanel_LogMessage : GLabel
    {
        public GLabel m_ContentPane_LogMessage;
        public GButton m_Button_Close;
        public const string URL = "ui://oky0ubd1o0kv9v1";

        public static UI_UIPanel_LogMessage CreateInstance()
        {
            return (UI_UIPanel_LogMessage) UIPackage.CreateObject("UIPackage_Main", "UIPanel_LogMessage");
        }

        public UI_UIPanel_LogMessage()
        {
        }

        public override void ConstructFromXML(XML xml)
        {
            base.ConstructFromXML(xml);

            m_ContentPane_LogMessage = (GLabel)GetChildAt(2);
            m_Button_Close = (GButton)GetChildAt(4);
            OnCreate();
        }

        #region CreateFunctions

        private void OnCreate()
        {
            this.CenteredAndFullScreen();
            visible = false;
            m_Button_Close.onClick.Add(OnClick_BtnClose);
        }

        #endregion

        #region ButtonTrigger

        private void OnClick_BtnClose()
        {
            Hide();
        }

        #endregion

        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (visible)
            {
                // Adding an existing child again moves it to the end of the root's children.
                GRoot.inst.AddChild(this);
            }
        }

        #region PublicEvent

        public void Show(string message)
        {
            // A second message while one is open is dropped, not queued.
            if (visible)
                return;
            GRoot.inst.AddChild(this);
            visible = true;
            m_ContentPane_LogMessage.text = message;
        }

        public void Hide()
        {
            visible = false;
        }

        #endregion
    }
}
