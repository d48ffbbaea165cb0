namespace Caltavex
{
	using System;

	/// <summary>
	/// Defines the TextExtractionFailedException Exception.
	/// </summary>
	[Serializable]
	public class TextExtractionFailedException : Exception
	{
		#region Construction

		/// <summary>Initializes a new instance of the TextExtractionFailedException class.</summary>
		public TextExtractionFailedException() : base() {}

		/// <summary>Initializes a new instance of the TextExtractionFailedException class with a specified error message.</summary>
		/// <param name="message">The message that describes the error.</param>
		public TextExtractionFailedException(
			string message) : base(message) {}

		/// <summary>Initializes a new instance of the TextExtractionFailedException class with a specified error message and a reference to the inner exception that is the cause of this exception</summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception</param>
		public TextExtractionFailedException(
			string message,
			Exception innerException) : base(message,innerException) {}

		/// <summary>Initializes a new instance of the TextExtractionFailedException class with serialized data.</summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		protected TextExtractionFailedException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info,context) {}
		#endregion
	}

	/// <summary>
	/// Defines the TextExtractionAbortedException Exception.
	/// </summary>
	[Serializable]
	public class TextExtractionAbortedException : Exception
	{
		#region Construction

		/// <summary>Initializes a new instance of the TextExtractionAbortedException class.</summary>
		public TextExtractionAbortedException() : base() {}

		/// <summary>Initializes a new instance of the TextExtractionAbortedException class with a specified error message.</summary>
		/// <param name="message">The message that describes the error.</param>
		public TextExtractionAbortedException(
			string message) : base(message) {}

		/// <summary>Initializes a new instance of the TextExtractionAbortedException class with a specified error message and a reference to the inner exception that is the cause of this exception</summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception</param>
		public TextExtractionAbortedException(
			string message,
			Exception innerException) : base(message,innerException) {}

		/// <summary>Initializes a new instance of the TextExtractionAbortedException class with serialized data.</summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
		protected TextExtractionAbortedException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info,context) {}
		#endregion
	}
}
