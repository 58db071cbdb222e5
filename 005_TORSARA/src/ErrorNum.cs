/*
 * Three error states: none, initialization failure and operation failure.
 */
namespace TORSARA
{
	enum ErrorNum
	{
		NONE,INITERROR,OPERATIONERROR
	}
}
