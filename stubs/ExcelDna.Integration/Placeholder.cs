namespace ExcelDna.Integration { }
