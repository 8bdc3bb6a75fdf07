/*
 * Enumerates two value kinds, String (0, the default) and Integer (1).
 */
namespace Welbeza.Solutions.Facade.CommonFacade
{
    public enum DataType
    {
        String, 
		Integer
    }
}
