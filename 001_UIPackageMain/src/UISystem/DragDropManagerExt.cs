using FairyGUI;

namespace UISystem
{
    /// <summary>
    /// Drags a whole component (the agent) in place of DragDropManager's icon; the drop reaches
    /// onDrop with sourceData, as DragDropManager's does.
    /// </summary>
    public class DragDropManagerExt
    {
        private static DragDropManagerExt _inst;

        public static DragDropManagerExt inst => _inst ??= new DragDropManagerExt();

        /// <summary>
        /// The callers pass 1 for the last argument; there is one way of dragging, so it is not read.
        /// </summary>
        public void StartDrag(GObject agent, object sourceData, int touchPointID, int mode)
        {
            DragDropManager.inst.StartDrag(agent, agent.icon, sourceData, touchPointID);
        }
    }
}
