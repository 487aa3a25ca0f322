namespace SellaTra.Presentation.Models.Api
{
    /// <summary>
    /// 均值展示项配置Dto
    /// </summary>
    public record AverageValueItemConfigDto(string Icon, string Title, string Unit, string Type, int? TagId);
    
}
