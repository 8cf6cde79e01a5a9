/*
 * Declares reads of three page models: chisiamoDto, fordserviceDto and HomeDto.
 */
using lanbevan.umbraco.ModelsStandard;

namespace Zalrador.Core.Services.Pages
{
    public interface IPagesService
    {
        chisiamoDto GetChiSiamo();
        fordserviceDto GetFordService();

        HomeDto GetHome();
    }
}
