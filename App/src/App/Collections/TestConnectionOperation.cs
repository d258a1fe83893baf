using MelmeTro;
namespace App.Collections
{
	internal class TestConnectionOperation: SapConnectionOperationBase , IOperation
	{
		public string GetDescription()
		{
			return "<rsb:info desc='Tests the connection.'>" + InfoText.NewLine + "<input name='timeout'           desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout.' default='60' /><input name=internalconfig#     desc='Sets a configuration setting on component.'/></rsb:info>";
		}
		/// <summary>
		/// Opens the connection only if IsOpen() reports it is not already open, and always releases it
		/// afterwards.
		/// </summary>
		public void TestConnection(IOperationContext input)
		{
			try
			{
				this.CreateConnection(input);
				if (!this.connection.IsOpen())
				{
					this.connection.Open();
				}
			}
			catch (OperationException ex)
			{
				// Only OperationException errors are caught; the coded error is used when CodedError is set and an RFCUrl
				// was given, and the original exception is rethrown otherwise.
				if (this.CodedError && !StringHelpers.IsNullOrEmpty(input.GetInput("RFCUrl")))
				{
					object[] args = new object[]
					{
						this.ErrorCode,
						this.ErrorMessage
					};
					throw Messages.CreateError("Test Connection", "ERROR: {0}. Message: {1}", args);
				}
				throw ex;
			}
			finally
			{
				this.connection.Close();
			}
		}
	}
}
