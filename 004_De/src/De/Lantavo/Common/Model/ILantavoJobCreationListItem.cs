namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A node of a job's tree as the client lists it: a job, a file, a page or an area. The walks
    /// up and down the tree are in <see cref="LantavoJobCreationListItemExtensions"/>.
    /// </summary>
    public interface ILantavoJobCreationListItem
    {
    }
}
