using System.Collections.Generic;

namespace peldaBex
{
    /// <summary>
    /// The container labels of a query result, filled by ContainerLabelModelExtensions.Init.
    /// </summary>
    public class ContainerLabelModel
    {
        public List<ContainerLabelDto> lDto { get; set; } = new List<ContainerLabelDto>();
    }
}
