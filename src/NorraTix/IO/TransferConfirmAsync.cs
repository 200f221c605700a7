namespace NorraTix.IO
{
    /// <exclude/>
    public delegate void TransferConfirmEventHandler ( object sender, TransferConfirmEventArgs e );
}
