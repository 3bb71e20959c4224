/*
 * Exposes a loading flag and an observable list of workflow tasks for a view to bind; the empty
 * constructor leaves both at their defaults.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using ObsaLia.Models;
using ObsaLia.Utility;
using Maui.BindableProperty.Generator.Core;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ObsaLia.Views
{
    public partial class WorkflowTaskViewModel : BindableObject
    {
        /// <summary>
        /// The generator makes this a one-way bindable property defaulting to true, so it reads as
        /// loading until set false.
        /// </summary>
        [AutoBindable(DefaultBindingMode = "OneWay", DefaultValue = "true")]
        private readonly bool _isLoading;

        public ObservableRangeCollection<WorkflowTask> WorkflowTasks { get; } = new();

        public WorkflowTaskViewModel()
        {
        }
    }

}
