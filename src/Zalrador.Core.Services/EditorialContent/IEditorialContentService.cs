/*
 * Declares two lists of ContenutoEditorialeDto items: a general one and a dealer one.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.EditorialContent
{
    public interface IEditorialContentService
    {
        List<ContenutoEditorialeDto> GetEditorialContent();
        List<ContenutoEditorialeDto> GetEditorialContentDealer();
    }
}
