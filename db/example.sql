-- Project 1 and its test case 1, which the README's start command runs.
DELETE FROM OleScriptTree WHERE NODE_ID IN (1, 2);
DELETE FROM Script WHERE SC_ID IN (1, 2);
DELETE FROM BaseParameter WHERE PA_PRJID = 1;

INSERT INTO OleScriptTree (NODE_ID, NODE_PIC_ID, NODE_TYPE, Column5, Column7) VALUES
    (1, 1, 2, NULL, 'ExampleProject'),
    (2, 1, 21, '2', NULL);

INSERT INTO Script (SC_ID, SC_NAME, SC_CONTENT, SC_PARAMETER) VALUES
    (1, 'ExampleCase',
     'Console.WriteLine(Greet(Device) + " x" + Retries + ", " + Phone);',
     '<MyTQ><p type="System.Int32" name="Loop" value="2"/><p type="System.Int32" name="Interval" value="500"/><p type="System.String" name="Phone" value="10086"/></MyTQ>'),
    (2, 'string Greet(string name)', 'return "hello " + name;', '<MyTQ/>');

INSERT INTO BaseParameter (PA_PRJID, PA_COMMONVAR) VALUES
    (1, '<MyTQ><v type="System.Int32" name="Retries" value="3"/><v type="System.string" name="Device" value="BaseMo"/></MyTQ>');
