/*
 * Holds one field change of a workflow as bindable properties. FromExternal maps the API record,
 * using the workflow type as Title and its type constant as Type.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Models;

public partial class WorkflowChange : BindableObject
{
		[AutoBindable]
		private readonly long? _workflowId;

		[AutoBindable]
		private readonly string _title;

		[AutoBindable]
		private readonly string _type;

		[AutoBindable]
		private readonly string _fieldName;

		[AutoBindable]
		private readonly string _beforeValue;

		[AutoBindable]
		private readonly string _afterValue;

		public static WorkflowChange FromExternal(Api.GetWorkflowChangesResponse.WorkflowChange workflowChange)
		{
				// Null before or after values become empty strings, so bound views get text
				// instead of null.
				return new WorkflowChange()
				{
						WorkflowId = workflowChange.workflowId,
						Title = workflowChange.workflowType,
						Type = workflowChange.workflowTypeConstant,
						FieldName = workflowChange.name,
						BeforeValue = workflowChange.before ?? "",
						AfterValue = workflowChange.after ?? ""
				};
		}
}
