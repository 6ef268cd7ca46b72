/*
 * Subclasses CP936, adding only a constructor that calls the base one.
 */
namespace DalnoRa
{
    class ENCgb2312 : CP936
    {
        public ENCgb2312() : base()
        {
        }

    }

}
