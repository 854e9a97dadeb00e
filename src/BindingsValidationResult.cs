/*
 * Carries Validate's output, with one entry per failing service type and its messages, plus the
 * exception AddBindings throws to deliver it.
 */
using System;
using System.Collections.Generic;

namespace DalleRio;

public class BindingsValidationResult
	{
		public bool IsValid => this.ValidationErrors.IsEmpty();

		public IList<BindingValidationError> ValidationErrors { get; } = new List<BindingValidationError>();
	}

	public class BindingValidationError
	{
		public ServiceTypeBindings ServiceTypeBindings { get; set; }

		public List<string> Errors { get; } = new();
	}

	public class InvalidServiceCollectionException : Exception
	{
		public BindingsValidationResult BindingsValidationResult { get; }

		/// <summary>
		/// No message is passed to the base Exception, so the details exist only in
		/// BindingsValidationResult.
		/// </summary>
		public InvalidServiceCollectionException(BindingsValidationResult bindingsValidationResult)
		{
			this.BindingsValidationResult = bindingsValidationResult;
		}
	}
