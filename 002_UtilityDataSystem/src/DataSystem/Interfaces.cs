namespace Utility.DataSystem
{
   /// <summary>
   /// A rule context: answers field queries and dispatches events and actions. The string-key
   /// GetValue, InvokeEvent and PerformAction are extensions in DataFieldContextEX.
   /// </summary>
   public interface IDataFieldContext
   {
      string Name { get; }
      DataValue GetValue(FieldQuery fieldQuery, bool refreshValue);
      void OnEvent(FieldEvent e);
      void OnAction(FieldAction fieldAction);
   }

   public interface IDataFieldContextOwner
   {
      IDataFieldContext Context { get; }
   }

   /// <summary>
   /// Answers field queries; isInterested false means "not mine" and the value is ignored.
   /// </summary>
   public interface IFieldSource
   {
      string Name { get; }
      DataValue GetData(IDataFieldContext context, FieldQuery fieldQuery, out bool isInterested);
   }

   public interface IFieldEventListener
   {
      string Name { get; }
      void OnEvent(IDataFieldContext context, FieldEvent e, out bool interested);
   }

   public interface IFieldActionPerformer
   {
      string Name { get; }
      void PerformAction(IDataFieldContext context, FieldAction fieldAction, out bool isInterested);
   }
}
