/*
 * Result objects for file upload and file fetch calls, carrying a status code, error text and
 * stack trace; both start with Status -1 until a result is set.
 */
using System;

namespace ElneRel.SmartDispo.BusinessObjects
{
	public class UploadFileResponse
	{
		public Int64 FileReferenceID { get; set; }
		public int Status { get; set; }
		public string ErrorMessage { get; set; }
		public string StackTrace { get; set; }

		public UploadFileResponse()
		{
			Status = -1;
		}
	}

	public class GetFileResponse
	{
		public int Status { get; set; }
		public string ErrorMessage { get; set; }
		public string StackTrace { get; set; }

		public GetFileResponse()
		{
			Status = -1;
		}
	
	}
}
